/*
 * Wraps one TeamMember for data binding, passing its name, contact details, user id and photo URL
 * straight through as read-only properties. Two commands act on whichever TeamMemberViewModel
 * arrives as the command parameter. SendEmail opens the platform mail composer for that member,
 * and PlacePhoneCall opens the dialer on the member's mobile number. Failures the platform reports
 * as unsupported or invalid are ignored, and any other exception is reported through App Center
 * Crashes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.AppCenter.Crashes;
using TelraNia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class TeamMemberViewModel : INotifyPropertyChanged
    {
        TeamMember TeamMember;

        public TeamMemberViewModel(TeamMember teamMember)
        {
            TeamMember = teamMember;
        }

        public string Name => TeamMember.Name;

        public string Email => TeamMember.Email;

        public string Mobile => TeamMember.Mobile;

        public long UserId => TeamMember.UserId;

        public string ImageUrl => TeamMember.ProfilePhoto;

        public Command ErrorDownloadingImage => new Command(error =>
        {
        });

        /// <summary>
        /// The property body runs on every read, so each access builds a fresh Command. The
        /// recipient comes from the parameter's Email, not from this instance, and the message has
        /// a fixed subject and an empty body.
        /// </summary>
        public Command SendEmail => new Command(async member =>
        {
            try
            {
                var memberViewModel = member as TeamMemberViewModel;
                var message = new EmailMessage
                {
                    Subject = "From JalreNix",
                    Body = "",
                    To = new List<string> {memberViewModel.Email}
                };
                await Xamarin.Essentials.Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Catching here keeps the exception inside the async lambda, so it is recorded
                // rather than escaping from an awaited void delegate.
                Crashes.TrackError(ex);
            }
        });

        /// <summary>
        /// The dialer receives the parameter's Mobile as-is. An empty number and a device without
        /// telephony are swallowed by the first two catches.
        /// </summary>
        public Command PlacePhoneCall => new Command(member =>
        {
            try
            {
                PhoneDialer.Open((member as TeamMemberViewModel).Mobile);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        });

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot turn the invocation into a null call.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, eventArgs);
            }
        }
    }
}
