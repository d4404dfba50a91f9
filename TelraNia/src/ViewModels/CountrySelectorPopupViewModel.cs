/*
 * Feeds a country picker popup. It loads the full country list once, narrows it as the user types,
 * and on confirmation broadcasts the chosen country through MessagingCenter before closing the
 * popups.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;
using TelraNia.Models;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Helpers;

namespace TelraNia.ViewModels
{
    public class CountrySelectorPopupViewModel : BaseViewModel
    {
        private INavigation Navigation { get; }

        private List<Country> _countries;
        public List<Country> Countries
        {
            get => _countries;
            set
            {
                if (Equals(_countries, value)) return;
                _countries = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Kept unchanged, so each search filters the full list rather than the previous result.
        /// </summary>
        private List<Country> AllCountries { get; }

        Country _selectedCountry;
        /// <summary>
        /// Bound to the list selection; CountrySelected reads it when the user confirms.
        /// </summary>
        public Country SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                if (Equals(_selectedCountry, value)) return;
                _selectedCountry = value;
                RaisePropertyChanged();
            }
        }

        #region Constructor
        /// <summary>
        /// The navigation passed in is what CountrySelected uses to close the popups.
        /// </summary>
        public CountrySelectorPopupViewModel(IUserDialogs userDialogs, INavigation navigation) : base(userDialogs)
        {
            Navigation = navigation;
            AllCountries = CountryHelper.GetCountries();
            Countries = AllCountries;

            
        }
        #endregion

        #region Commands

        public Command SearchCountries => new Command<string>(searchText => 
        {
            // Prefix match after lower-casing both sides, so "ger" finds "Germany". Empty or null
            // text restores the full list.
            Countries = string.IsNullOrEmpty(searchText) ? AllCountries : AllCountries.Where(x => x.Name.ToLower().StartsWith(searchText.ToLower())).ToList();        
        });

        public System.Windows.Input.ICommand CountrySelected => new Command(async() => 
        {
            // The choice is broadcast with the country as sender, only when a country was
            // selected. Then every open popup is closed, not only this one.
            if (SelectedCountry != null)
                MessagingCenter.Send(SelectedCountry, "SelectedCountryChanged");
            await Navigation.PopAllPopupAsync();    
        });
        #endregion
    }
}
