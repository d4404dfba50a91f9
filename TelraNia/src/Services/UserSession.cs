/*
 * Holds the current user in memory and mirrors it as JSON in Preferences under "UserCacheKey", so
 * it survives restarts. The getter loads from that cache on first use and falls back to a NewUser
 * placeholder when nothing usable is stored. The setter stores the user in memory and then
 * persists it. On iOS the user and its id are also passed to the IDeviceIdentifiers service.
 * DisconnectUser removes the stored keys and resets to a placeholder.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraNia.Services
{
    public class UserSession : IUserSession
    {
        const string Tag = "***UserSession***";
        User _user;
        User IUserSession.User
        {
            get
            {
                return GetUserFromCache();
            }
            set
            {
                // The setter writes through to Preferences at once, so a get after a set returns
                // this same instance without re-reading.
                _user = value;
                InsertUserIntoCache();
            }
        }

        User GetUserFromCache()
        {
            // Preferences is read only while _user is null; later reads return the in-memory
            // instance even if the stored value changes elsewhere.
            if (_user == null)
            {
                try
                {
                    var watch = new Stopwatch();
                    watch.Start();
                    var userData = Preferences.Get("UserCacheKey", "");
                    // A missing key returns the "" default, so a first launch gets a NewUser
                    // placeholder rather than null.
                    _user = string.IsNullOrEmpty(userData) ? new User { UserType = UserType.NewUser } : JsonConvert.DeserializeObject<User>(userData);
                }
                catch (KeyNotFoundException)
                {
                    _user = new User { UserType = UserType.NewUser };
                }
                catch (Exception)
                {
                    _user = new User { UserType = UserType.NewUser };
                }
            }

            return _user;
        }

        public void DisconnectUser()
        {

            try
            {
                // Clear user data related to push
                Preferences.Remove("userId");

                // Clear user data related to authentication
                SecureStorage.Remove("Accesstoken");
                Preferences.Remove("Accesstoken");
                Preferences.Remove("UserCacheKey");

                // Clear User object
                _user = new User { UserType = UserType.NewUser };

            }
            catch (Exception e)
            {
                Console.WriteLine("***UserSession*** DisconnectUser ERROR: " + e.Message);
            }
        }

        public void InsertUserIntoCache()
        {
            // Assigning null leaves the stored JSON in place, so the next get restores the
            // previously cached user.
            if (_user == null)
                return;

            if (Device.RuntimePlatform == "iOS")
            {
                // Cache user to configure One signal correctly if url is open in share extension
                try
                {
                    DependencyService.Resolve<IDeviceIdentifiers>().SetUserForExtension(_user);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("***UserSession*** InsertUserIntoCache Error: " + ex.Message);
                }
            }

            Console.WriteLine($"{Tag} InsertUserIntoCache: " + JsonConvert.SerializeObject(_user));
            Preferences.Set("UserCacheKey", JsonConvert.SerializeObject(_user));

            // A user with an id of zero or less is still cached as JSON but gets no "userId" entry
            // and no iOS id registration.
            if (_user.UserId <= 0)
            {
                return;
            }
            
            Preferences.Set("userId", _user.UserId);

            if (Device.RuntimePlatform == "iOS")
            {
                try
                {
                    DependencyService.Resolve<IDeviceIdentifiers>().SetUserId(_user.UserId);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
