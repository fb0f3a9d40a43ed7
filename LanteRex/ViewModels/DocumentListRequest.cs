/*
 * Holds a request for a documents list: which list source to show and an origin string, both plain
 * settable properties with no validation.
 */
using LanteRex.Model;
using LanteRex.Core.Models;
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.Services;
using PredefinedResults = LanteRex.Core.Models.PredefinedResults;

namespace LanteRex.ViewModels
{
    public class DocumentListRequest
    {
        public DocumentsListSource DocumentListType { get; set; }
        public string Origin { get; set; }
    }
}
