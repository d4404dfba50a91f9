/*
 * Keeps one shared SQLite connection to a database in the app data folder, with tables for Flic
 * button actions and per-button sticker names. Every public method first awaits Init, so the
 * connection is open and both tables exist before any query runs. Init opens the connection at
 * most once, even under concurrent calls, by checking, taking a semaphore and checking again.
 * Actions are looked up by user, button and click type. A sticker is written with
 * insert-or-replace and deleted by passing the button id as its key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TelraNia.Models.LocalDbModels;
using Xamarin.Essentials;

namespace TelraNia.Services
{
    public static class LocalDbService
    {
        static SQLiteAsyncConnection db;
        static readonly SemaphoreSlim initLock = new SemaphoreSlim(1, 1);

        public static async Task Init()
        {
            // Fast path: skips the lock once initialisation has succeeded.
            if (db != null)
                return;

            await initLock.WaitAsync();
            try
            {
                // Checked again because another caller may have finished Init while this one
                // waited on the lock.
                if (db != null)
                    return;

                // The second argument stores DateTime values as ticks.
                var conn = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "JalreNixData.db"), true);
                await conn.CreateTableAsync<FlicButtonAction>();
                await conn.CreateTableAsync<FlicButtonSticker>();
                // Assigned only after both tables exist, so no caller can use a half-prepared
                // connection.
                db = conn;
            }
            finally
            {
                // Released in finally, so a failed table creation does not leave the lock held; db
                // stays null and the next call retries.
                initLock.Release();
            }
            
        }

        //Functions for the quick links/flick actions
        public static async Task<int> AddFlicAction(FlicButtonAction action)
        {
            await Init();
            return await db.InsertAsync(action);
        }

        public static async Task<FlicButtonAction> GetFlickAction(long userId, string buttonId, string clickType)
        {
            await Init();
            // Returns null when no action matches all three values.
            return await db.Table<FlicButtonAction>().Where(x => x.UserId == userId && x.ButtonId==buttonId && x.ClickType == clickType).FirstOrDefaultAsync();
        }

        public static async Task<List<FlicButtonAction>> GetActionsForButton(long userId, string buttonId)
        {
            await Init();
            return await db.Table<FlicButtonAction>().Where(x => x.UserId == userId && x.ButtonId == buttonId).ToListAsync();
        }

        public static async Task DeleteAction(int id)
        {
            await Init();
            await db.DeleteAsync<FlicButtonAction>(id);
        }

        public static async Task DeleteAllActions(string buttonId)
        {
            await Init();
            // Matches by button id alone, so actions of every user on that button are removed.
            await db.Table<FlicButtonAction>().DeleteAsync(x => x.ButtonId == buttonId);
        }


        //Functions for the Flic Button Sticker Change List
        public static async Task<int> AddSticker(string buttonId, string stickerName)
        {
            await Init();
            // Replaces any existing row with the same primary key instead of adding a second one.
            return await db.InsertOrReplaceAsync(new FlicButtonSticker
            { ButtonId = buttonId, StickerName = stickerName });
        }



        public static async Task<string> GetStickerName(string buttonId)
        {
            await Init();
            var sticker = await db.Table<FlicButtonSticker>().Where(x => x.ButtonId == buttonId).FirstOrDefaultAsync();
            if (sticker != null)
                return sticker.StickerName;
            // Gives an empty string rather than null when the button has no sticker.
            return "";
        }

        public static async Task<IEnumerable<FlicButtonSticker>> GetAllStickers()
        {
            await Init();
            return await db.Table<FlicButtonSticker>().ToListAsync();
        }

        public static async Task<int> DeleteSticker(string buttonId)
        {
            await Init();
            // The returned count is 0 when no sticker has that key.
            return await db.DeleteAsync<FlicButtonSticker>(buttonId);
        }
    }
}
