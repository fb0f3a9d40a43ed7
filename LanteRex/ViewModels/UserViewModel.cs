/*
 * Holds a user's first name, last name and user name as bindable properties. Each setter stores
 * the value and raises a change notification so bound views refresh, even when the value is
 * unchanged. Nothing in this class fills the values itself; whoever holds the instance sets them.
 */
using System.Security.Principal;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.Model;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class UserViewModel : BaseViewModel
    {
        private string _firstName;
        private string _lastName;
        private string _userName;

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }
    }
}
