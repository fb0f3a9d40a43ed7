/*
 * Declares the settings contract. It holds string credentials and tokens, a session object, and a
 * folder request that carries cabinets and indexes. It also holds three observable preference
 * collections, a collection of intray profiles, and identity-pool and API endpoint strings. Three
 * void methods handle clearing and saving, and saving is split into credentials and all other
 * settings so an implementer can write each group separately.
 */
using System.Collections.ObjectModel;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;

namespace LanteRex.Core.Interfaces
{
    public interface ILanteRexSettings
    {
        string AccessToken { get; set; }

        string MobileUserName { get; set; }

        string Password { get; set; }

        string RefreshToken { get; set; }

        SessionInfo SessionInfo { get; set; }
      
        /// <summary>
        /// CabinetAndIndexes is typed as the GetFoldersRequest request model, not as a response
        /// type.
        /// </summary>
        GetFoldersRequest CabinetAndIndexes { get; set; }

        /// <summary>
        /// The value is the Cabinet number
        /// </summary>
        ObservableCollection<PreferredIndexes> FileNamePreferences { get; set; }

        /// <summary>
        /// The value is the Cabinet number
        /// </summary>
        ObservableCollection<PreferredIndexes> GroupSearchByPreferences { get; set; }

        /// <summary>
        /// The value is the Cabinet Index
        /// </summary>
        ObservableCollection<PreferredIndexes> KeyIndexesPreferences { get; set; }
        ObservableCollection<IntrayProfile> OtherIntrays { get; set; }
        string IdToken { get; set; }
        string CognitoUserPoolId { get; set; }
        string CognitoUserPoolClientId { get; set; }
        string IdentityPoolId { get; set; }
        string ApiGatewayUrl { get; set; }

        void ClearSettings();

        void SaveCredentials();

        void SaveOtherSettings();
    }
}
