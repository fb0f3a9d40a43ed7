/*
 * Wraps the app's calls to the LanteRex API behind typed Result objects. Most calls follow one
 * path: an optional connectivity check, an ApiRequestModel named by a task string such as "TASKS"
 * or "FOLDERS", `GetApiResponseAsync` on the injected service, then Json.NET parsing of the
 * response Payload. Several methods also write what they fetch into `_platformService.Settings`
 * and persist it with SaveOtherSettings, so the cache readers and preference methods depend on
 * those earlier calls. GetCabinets, LoadIndexes and GetPreferences for key indexes read
 * `Settings.CabinetAndIndexes` directly, so LoadPreferencesAsync or LoadFolderData must fill it
 * first. Analytics events go out through TrackEvent, whose errors never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Helpers
{
    /// <summary>
    /// Holds only the two injected services. It implements IDisposable so it can sit in a using
    /// block, as UploadDocument does; Dispose does no cleanup of its own.
    /// </summary>
    public class CommonFunctions : IDisposable
    {
        /// <summary>
        /// Comes from the constructor argument or, when that is null, from the SimpleIoc default
        /// container.
        /// </summary>
        private readonly ILanteRexService _lanteRexService;
        private readonly IPlatformService _platformService;

        /// <summary>
        /// A null argument is replaced by whatever SimpleIoc.Default holds for that interface. This
        /// lets callers pass only what they have, and the one-argument overload relies on it for
        /// the LanteRex service.
        /// </summary>
        public CommonFunctions(ILanteRexService lanteRexService, IPlatformService platformService)
        {
            _lanteRexService =
                lanteRexService ?? SimpleIoc.Default.GetInstance<ILanteRexService>();

            _platformService = platformService ?? SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        /// <summary>
        /// Always resolves the LanteRex service from SimpleIoc.
        /// </summary>
        public CommonFunctions(IPlatformService platformService) : this(null, platformService)
        {
        }

        /// <summary>
        /// Lets callers find out whether a LanteRex service was obtained before using methods that
        /// dereference `_lanteRexService` without a check.
        /// </summary>
        public bool IsLanteRexServiceSetup => _lanteRexService != null;

        public bool IsPlatformServiceSetup => _platformService != null;

        /// <summary>
        /// Determine if there is an internet connection
        /// </summary>
        /// <returns></returns>
        public Result CheckInternetConnectivity()
        {
            // When the returned Result has Success false, callers copy its ErrorMessage and Status
            // into their own typed Result, so this value decides what the user sees offline.
            return _lanteRexService.CheckInternetAccess();

        }

        /// <summary>
        /// Saves the provided index values search args to local cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="selectedDateOption"></param>
        /// <param name="keyword"></param>
        public void SaveIndexValueSearchArgsToCache(string key, SearchDateOptions selectedDateOption, string keyword)
        {
            // Bundles the chosen date option and keyword so SearchHelpers can store them under the
            // caller's key, for GetIndexValueSearchArgsFromCache to read back.
            var indexValueSearchArgs = new UsedSearchArgs
            {
                SearchDateOptions = selectedDateOption,
                Keyword = keyword
            };

            SearchHelpers.SetIndexValueSearchArgs(key, indexValueSearchArgs);
        }

        /// <summary>
        /// Fetches previous user search arguments
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isIndexValueSearch"></param>
        /// <returns></returns>
        public UsedSearchArgs GetIndexValueSearchArgsFromCache(string key, bool isIndexValueSearch)
        {
            // For a search that is not an index value search, the cache is not read and a fresh
            // UsedSearchArgs with default values is returned.
            return !isIndexValueSearch ? new UsedSearchArgs() : SearchHelpers.GetIndexValueSearchArgs(key);
        }

        /// <summary>
        /// Shows a prompt only when the action is supported and its PromptMessage has visible text.
        /// Otherwise it returns NoPromptToDisplay without resolving or calling the notification
        /// service.
        /// </summary>
        public async Task<Result<ShowTaskPromptResponse>> DisplayPromptMessage(TaskAction taskAction)
        {
            if (taskAction.IsActionSupported && !string.IsNullOrWhiteSpace(taskAction.PromptMessage))
            {
                var notificationService = SimpleIoc.Default.GetInstance<INotificationService>();

                // These start empty, so a PromptKindEnum value the switch does not cover still
                // shows an alert, with an empty caption and empty button titles.
                string caption = string.Empty;
                string positiveResponseTitle = string.Empty;
                string negativeResponseTitle = string.Empty;

                switch (taskAction.PromptKindEnum)
                {
                    case PromptKindEnum.Information:
                        caption = "Information";
                        positiveResponseTitle = "OK";
                        negativeResponseTitle = "Cancel";
                        break;
                    case PromptKindEnum.Question:
                        caption = "Question";
                        positiveResponseTitle = "Yes";
                        negativeResponseTitle = "No";
                        break;
                    case PromptKindEnum.Stop:
                        caption = "Stop";
                        positiveResponseTitle = "OK";
                        negativeResponseTitle = "Cancel";
                        break;
                    case PromptKindEnum.Warning:
                        caption = "Warning";
                        positiveResponseTitle = "OK";
                        negativeResponseTitle = "Cancel";
                        break;
                }

                // DisplayAlert yields true for the positive button. For example, a Question prompt
                // answered with "Yes" returns PromptMessageAffirmed, and "No" returns
                // PromptMessageDeclineOrCancelled.
                var showYesOption = await notificationService.DisplayAlert(caption, taskAction.PromptMessage,
                    positiveResponseTitle, negativeResponseTitle);

                return new Result<ShowTaskPromptResponse> { Value = showYesOption ? ShowTaskPromptResponse.PromptMessageAffirmed : ShowTaskPromptResponse.PromptMessageDeclineOrCancelled };
            }

            return new Result<ShowTaskPromptResponse> { Value = ShowTaskPromptResponse.NoPromptToDisplay };
        }

        /// <summary>
        /// Invokes selected task action.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<Result<TaskActionResponse>> InvokeTaskActionAsync(TaskActionRequest request)
        {
            // The try block surrounds the connectivity check as well, so an exception from any
            // step ends in the FailedToActionTask result in the catch.
            try
            {
                var connectivityResult = CheckInternetConnectivity();

                if (!connectivityResult.Success)
                {
                    return new Result<TaskActionResponse>
                    {
                        Success = false,
                        ErrorMessage = connectivityResult.ErrorMessage,
                        Status = connectivityResult.Status
                    };
                }

                // The task name "TASKACTION" and the request object go together into the model
                // that the service sends.
                var apiModel = new ApiRequestModel(_platformService, "TASKACTION", request);

                var result = await _lanteRexService.GetApiResponseAsync(apiModel);

                if (!result.Success)
                {
                    // A FailedToConnect status is replaced by the task-specific FailedToActionTask
                    // message and status; any other failure passes through unchanged.
                    return result.Status == StatusCode.FailedToConnect
                        ? new Result<TaskActionResponse>
                        {
                            Success = false,
                            ErrorMessage = PredefinedResults.FailedToActionTask.ErrorMessage,
                            Status = PredefinedResults.FailedToActionTask.Status
                        }
                        : new Result<TaskActionResponse>
                        {
                            Success = false,
                            ErrorMessage = result.ErrorMessage,
                            Status = result.Status
                        };
                }

                // If the payload cannot be parsed, the exception is caught below and reported as
                // FailedToActionTask.
                var response = JsonConvert.DeserializeObject<TaskActionResponse>(result.Value.Payload);
                return new Result<TaskActionResponse> { Success = true, Value = response, Status = StatusCode.OK };
            }
            catch
            {
                return new Result<TaskActionResponse>
                {
                    Success = false,
                    ErrorMessage = PredefinedResults.FailedToActionTask.ErrorMessage,
                    Status = PredefinedResults.FailedToActionTask.Status
                };
            }
            finally
            {
                // The finally block runs on every exit, including the early offline return and the
                // catch, so a Task/Action analytics event is tracked whether or not the action
                // succeeded. TrackEvent itself returns early when internet access is not known to
                // be available.
                await TrackEvent(new UserEvent
                {
                    Category = Categories.Task,
                    Action = Actions.Action
                }, new CustomDefinitions
                {
                    SourceDimension = "MyTasks"
                });
            }
        }

        /// <summary>
        /// Fetch list of Other Intrays available to current user
        /// </summary>
        /// <returns></returns>
        public async Task<Result<IEnumerable<IntrayProfile>>> GetOtherIntraysAsync()
        {
            // Unlike the task methods, this one has no try block, so a parse failure or null
            // settings propagate to the caller as exceptions.
            var connectivityResult = CheckInternetConnectivity();

            if (!connectivityResult.Success)
            {
                return new Result<IEnumerable<IntrayProfile>>
                {
                    Success = false,
                    ErrorMessage = connectivityResult.ErrorMessage,
                    Status = connectivityResult.Status
                };
            }

            var apiModel = new ApiRequestModel(_platformService, "GROUPINTRAYS", null);

            var result = await _lanteRexService.GetApiResponseAsync(apiModel);

            if (!result.Success)
            {
                return new Result<IEnumerable<IntrayProfile>>
                {
                    Success = false,
                    ErrorMessage = result.ErrorMessage,
                    Status = result.Status
                };
            }

            // After conversion, the profiles replace Settings.OtherIntrays and are persisted,
            // which is the data GetOtherIntraysFromCache later serves.
            var otherIntrays =
                JsonConvert.DeserializeObject<GetOtherIntraysResponse>(result.Value.Payload).ConvertToIntrayProfiles();

            _platformService.Settings.OtherIntrays = new ObservableCollection<IntrayProfile>(otherIntrays);
            _platformService.Settings.SaveOtherSettings();

            return new Result<IEnumerable<IntrayProfile>>
            {
                Success = true,
                Value = otherIntrays,
                Status = StatusCode.OK
            };
        }

        /// <summary>
        /// Fetch task instance comments
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<TaskInstanceCommentsResponse> GetTaskInstanceCommentsAsync(
            GetTaskCommentsRequest request)
        {
            // No connectivity check is made here. The failure response is built first, with
            // IsSuccessful false, an empty comment array and the service's error message, and it
            // is returned unless a successful payload replaces it.
            var apiModel = new ApiRequestModel(_platformService, "TASKCOMMENTS", request);
            var result = await _lanteRexService.GetApiResponseAsync(apiModel);

            var response = new TaskInstanceCommentsResponse
            {
                IsSuccessful = false,
                ErrorMessage = result.ErrorMessage,
                TaskInstanceComments = new TaskInstanceComment[0],
                IsMaxReached = false
            };

            // On success the whole preset response is replaced by the parsed payload. If parsing
            // throws, the preset failure is kept and only its message changes to a fixed text.
            try
            {
                if (result.Success)
                {
                    response = JsonConvert.DeserializeObject<TaskInstanceCommentsResponse>(result.Value.Payload);
                }
            }
            catch
            {
                response.ErrorMessage = "Failed to retrieve comments";
            }

            return response;

        }

        /// <summary>
        /// Fetch users tasks
        /// </summary>
        /// <returns></returns>
        public async Task<Result<IEnumerable<TaskInfo>>> GetMyTaskInfoAsync()
        {
            // An offline result returns before the try, so the cached-task flag is not invalidated
            // in that case.
            var connectivityResult = CheckInternetConnectivity();

            if (!connectivityResult.Success)
            {
                return new Result<IEnumerable<TaskInfo>>
                {
                    Success = false,
                    ErrorMessage = connectivityResult.ErrorMessage,
                    Status = connectivityResult.Status
                };
            }


            try
            {
                var apiModel = new ApiRequestModel(_platformService, "TASKS", null);

                var result = await _lanteRexService.GetApiResponseAsync(apiModel);

                if (!result.Success)
                {
                    return new Result<IEnumerable<TaskInfo>>
                    {
                        Success = false,
                        ErrorMessage = result.ErrorMessage,
                        Status = result.Status
                    };
                }

                // A successful parse records how many tasks arrived in TemporaryCachedTasks and
                // loads the workers' metadata into TaskHelpers, before the converted list is
                // returned.
                var response = JsonConvert.DeserializeObject<GetTasksResponse>(result.Value.Payload);
                var tasks = response.MyTasks.ConvertToTaskInfoList();
                TemporaryCachedTasks.FlagAsCached(response.MyTasks.Count());
                TaskHelpers.LoadWorkersMetaData(response.WorkersMetaData);

                return new Result<IEnumerable<TaskInfo>> { Success = true, Value = tasks, Status = StatusCode.OK };
            }
            catch
            {
                // Any exception from the request, the parse or the cache updates clears the
                // cached-task flag and is reported as FailedToConnect, whatever the real cause.
                TemporaryCachedTasks.InvalidateCache();
                return new Result<IEnumerable<TaskInfo>>
                {
                    Success = false,
                    ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage,
                    Status = StatusCode.FailedToConnect
                };
            }
        }

        /// <summary>
        /// Get the task information
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<Result<TaskDetails>> GetMyTaskInstanceAsync(GetTaskDetailsRequest request)
        {
            // The offline return comes before the try, so no View event is tracked when there is
            // no connection.
            var connectivityResult = CheckInternetConnectivity();

            if (!connectivityResult.Success)
            {
                return new Result<TaskDetails>
                {
                    Success = false,
                    ErrorMessage = connectivityResult.ErrorMessage,
                    Status = connectivityResult.Status
                };
            }

            try
            {
                // Uses the same "TASKS" task name as GetMyTaskInfoAsync, but passes the
                // GetTaskDetailsRequest with it.
                var apiModel = new ApiRequestModel(_platformService, "TASKS", request);

                var result = await _lanteRexService.GetApiResponseAsync(apiModel);

                if (result.Success)
                {
                    var response = JsonConvert.DeserializeObject<GetMyTaskInstanceResponse>(result.Value.Payload).ConvertToTaskDetails();
                    return new Result<TaskDetails>
                    {
                        Success = true,
                        Value = response,
                        Status = StatusCode.OK
                    };
                }
                else
                {
                    return new Result<TaskDetails>
                    {
                        Success = false,
                        ErrorMessage = result.ErrorMessage,
                        Status = result.Status
                    };
                }
            }
            catch (Exception error)
            {
                // The exception is only written to the console; control then leaves through the
                // finally block and reaches the generic failure result after it.
                System.Console.WriteLine(error.ToString());

            }
            finally
            {
                // Tracks a Task/View event on every path that gets past the connectivity check,
                // whether it succeeded, failed or threw.
                await TrackEvent(new UserEvent
                {
                    Category = Categories.Task,
                    Action = Actions.View
                }, new CustomDefinitions
                {
                    SourceDimension = "MyTasks"
                });
            }

            // Reached only after an exception was caught. Status is left at its default here,
            // unlike the other failure results.
            return new Result<TaskDetails>
            {
                Success = false,
                ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage
            };
        }

        /// <summary>
        /// Get other intrays received from the server
        /// </summary>
        /// <returns></returns>
        public Result<IEnumerable<IntrayProfile>> GetOtherIntraysFromCache()
        {
            // The cache is used only when it holds at least one intray and the server version
            // supports group intrays; otherwise the caller gets a failure and is expected to fetch
            // the list.
            if (_platformService.Settings.OtherIntrays != null && _platformService.Settings.OtherIntrays.Any() &&
                FeatureCompatibility.SupportsGroupIntrays(_platformService.Settings.SessionInfo.ServerVersion))
            {
                var othIntrays = _platformService.Settings.OtherIntrays;

                // An entry with FolderId 0 counts as stale only on servers that support user
                // intrays. For example, a cached list containing FolderId 0 on such a server
                // returns a failure, while on an older server the same list is served.
                if (othIntrays.Any(i => i.FolderId == 0) && FeatureCompatibility.SupportsUserIntrays(_platformService.Settings.SessionInfo.ServerVersion))
                {
                    //do not use this cached data as it is old data, fetch new
                    return new Result<IEnumerable<IntrayProfile>>
                    {
                        Success = false,
                    };
                }

                // ToList hands back a separate list rather than the settings collection itself.
                return new Result<IEnumerable<IntrayProfile>>
                {
                    Success = true,
                    Value = othIntrays.ToList()
                };
            }

            return new Result<IEnumerable<IntrayProfile>>
            {
                Success = false,
            };

        }

        /// <summary>
        /// Returns the raw service result without parsing it. LoadPreferencesAsync parses it, and
        /// LoadFolderData accepts such a response.
        /// </summary>
        public async Task<Result<ResponseModel>> GetFoldersResponse()
        {
            var apiModel = new ApiRequestModel(_platformService, "FOLDERS", null);
            return await _lanteRexService.GetApiResponseAsync(apiModel);
        }

        /// <summary>
        /// A null intray means the recent documents list is wanted: "RECENTDOCUMENTS" is sent with
        /// no arguments, and the session info refresh below happens only then.
        /// </summary>
        public async Task<Result<FileItem[]>> GetFilesResponse(IntrayProfile currentIntray = null)
        {
            var isRecentDocumentsPage = currentIntray == null;

            var apiTask = isRecentDocumentsPage ? "RECENTDOCUMENTS" : "INTRAYDOCUMENTS";

            // On servers without user intray support, the type comes from the Id alone: Id -1
            // gives MyIntray and any other Id, such as 7, gives GroupIntrays. On newer servers the
            // intray's own GetIntrayType decides.
            var intrayArgs = isRecentDocumentsPage
                ? null
                : new GetIntrayContentRequest
                {
                    IntrayId = currentIntray.Id,
                    IntrayType = !FeatureCompatibility.SupportsUserIntrays(_platformService.Settings.SessionInfo.ServerVersion)
                        ? currentIntray.Id == -1 ? IntrayTypeName.MyIntray : IntrayTypeName.GroupIntrays
                        : currentIntray.GetIntrayType()
                };

            var apiModel = new ApiRequestModel(_platformService, apiTask, intrayArgs);
            var result = await _lanteRexService.GetApiResponseAsync(apiModel);
            if (result.Success)
            {
                try
                {
                    var itemsResponse = JsonConvert.DeserializeObject<GetFileItemsResponse>(result.Value.Payload);
                    var files = itemsResponse.Files;

                    // The recent documents response carries session info as JSON. It replaces the
                    // stored SessionInfo, is persisted, and OnSessionInfoUpdated is broadcast
                    // through the MVVM Light messenger so subscribers can react.
                    if (isRecentDocumentsPage)
                    {
                        _platformService.Settings.SessionInfo = JsonConvert.DeserializeObject<SessionInfo>(result.Value.SessionInfo);
                        _platformService.Settings.SaveOtherSettings();
                        Messenger.Default.Send(ActionMessages.OnSessionInfoUpdated);
                    }

                    return new Result<FileItem[]>
                    {
                        Status = StatusCode.OK,
                        Success = true,
                        Value = files.ConvertToFileItems()
                    };
                }
                catch (Exception)
                {
                    // A parse failure, including a failure in the session info part, is reported
                    // as FailedToConnect even though the request itself succeeded.
                    return new Result<FileItem[]>
                    {
                        Status = StatusCode.FailedToConnect,
                        ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage,
                        Success = false
                    };
                }
            }
            else
            {
                // Service failures pass through with their own status and message.
                return new Result<FileItem[]>
                {
                    Status = result.Status,
                    Success = false,
                    ErrorMessage = result.ErrorMessage
                };
            }
        }

        /// <summary>
        /// The work runs on the thread pool via Task.Run and is awaited. The surrounding catch
        /// swallows every exception, so a failed analytics call never fails the caller.
        /// </summary>
        public async Task TrackEvent(UserEvent eventArgs,
            CustomDefinitions customDimensions = null)
        {
            try
            {
                await Task.Run(() =>
                {
                    // HasInternetAccess is nullable; both an unknown (null) value and false skip
                    // tracking entirely.
                    if (_lanteRexService.HasInternetAccess is null ||
                        !_lanteRexService.HasInternetAccess.Value) return;

                    // The gateway URL and user name are stored encrypted in settings and are
                    // decrypted with PclEncryption before use.
                    var url = PclEncryption.FromEncrypted(_platformService.Settings.ApiGatewayUrl);
                    var username = PclEncryption.FromEncrypted(_platformService.Settings.MobileUserName);
                    // Android maps to "android", iOS to "ios", and every other platform value to
                    // "windows".
                    var datasource = _platformService.Platform == GoPlatform.Android
                            ? "android"
                            : _platformService.Platform == GoPlatform.iOS ? "ios" : "windows"
                        ;

                    // Name and Id both use the enum's text form, so on Android both read
                    // "LanteRex.Go.Android".
                    var appUser = new AppUser
                    {
                        Application = new GoAppData
                        {
                            Name = $"LanteRex.Go.{_platformService.Platform}",
                            Id = $"LanteRex.Go.{_platformService.Platform}",
                            Version = _platformService.AppVersion(),
                            InstallerId = string.Empty,
                            DataSource = datasource
                        },
                        CognitoUserId = username,
                        SiteId = _platformService.Settings.SessionInfo.SiteId.ToString(),
                        SupportAnalytics =
                            FeatureCompatibility.SupportsGoogleAnalytics(_platformService.Settings.SessionInfo
                                .ServerVersion)
                    };

                    // The SupportAnalytics flag, derived from the server version, is passed along
                    // with the user data, and the shared GoogleAnalytics helper receives the
                    // decrypted URL.
                    LanteRex.MobileService.Shared.GoogleAnalytics.GoogleAnalytics.TrackEvent(url, appUser, eventArgs, customDimensions);
                });
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// If cabinets are already cached, only the key-index preferences are filled, and only when
        /// the server supports them and none exist yet. Otherwise folders are fetched and all three
        /// preference sets are rebuilt.
        /// </summary>
        public async Task<Result> LoadPreferencesAsync()
        {
            var cabinetAndIndexes = _platformService.Settings.CabinetAndIndexes;
            // Assumes a non-null CabinetAndIndexes has a non-null Cabinets collection; an empty
            // one takes the fetch path.
            if (cabinetAndIndexes != null && cabinetAndIndexes.Cabinets.Any())
            {
                if (FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion) &&
                    !_platformService.Settings.KeyIndexesPreferences.Any())
                {
                    FileItemHelper.LoadKeyIndexesPreferredIndexes();
                    _platformService.Settings.SaveOtherSettings();
                }
            }
            else
            {
                // A failed folder fetch is returned as-is, so the caller sees the service's own
                // status and message.
                var response = await GetFoldersResponse();

                if (response.Success)
                {
                    // The payload is parsed into a GetFoldersRequest, which becomes the cached
                    // CabinetAndIndexes. The preferred-index loaders then run in this order, and
                    // the settings are saved after all three.
                    var folders = JsonConvert.DeserializeObject<GetFoldersRequest>(response.Value.Payload);
                    _platformService.Settings.CabinetAndIndexes = folders;
                    FileItemHelper.LoadPreferredIndexes();
                    FileItemHelper.LoadGroupSearchByPreferredIndexes();
                    FileItemHelper.LoadKeyIndexesPreferredIndexes();
                    _platformService.Settings.SaveOtherSettings();
                }
                else
                {
                    return response;
                }
            }

            return PredefinedResults.Ok;
        }

        /// <summary>
        /// Performs the same parse, store, load-preferences and save sequence as the fetch branch
        /// of LoadPreferencesAsync, but on a response the caller already has; the two should stay
        /// in step.
        /// </summary>
        public void LoadFolderData(ResponseModel responseModel)
        {
            var folders = JsonConvert.DeserializeObject<GetFoldersRequest>(responseModel.Payload);
            _platformService.Settings.CabinetAndIndexes = folders;
            FileItemHelper.LoadPreferredIndexes();
            FileItemHelper.LoadGroupSearchByPreferredIndexes();
            FileItemHelper.LoadKeyIndexesPreferredIndexes();
            _platformService.Settings.SaveOtherSettings();
        }

        public IEnumerable<Cabinet> GetCabinets()
        {
            // Sorted by cabinet name. This throws if folder data has not been loaded into settings
            // yet.
            return _platformService.Settings.CabinetAndIndexes.Cabinets.OrderBy(c => c.Name);
        }

        /// <summary>
        /// Success needs both the transport call and the server's ApiResponseResult to report
        /// success; any failure, including an exception, becomes FailedToMoveDocument.
        /// </summary>
        public async Task<Result> MoveToIntrayResponse(PutMoveToIntrayRequest request)
        {
            try
            {
                var apiModel = new ApiRequestModel(_platformService, "MOVETOINTRAY", request);
                var getResult = await _lanteRexService.GetApiResponseAsync(apiModel);

                if (getResult.Success)
                {
                    var response = JsonConvert.DeserializeObject<ApiResponseResult>(getResult.Value.Payload);
                    return response.Success ? PredefinedResults.Ok : PredefinedResults.FailedToMoveDocument;
                }
                else
                {
                    // Here getResult.Success is false, so this always evaluates to
                    // FailedToMoveDocument.
                    return !getResult.Success ? PredefinedResults.FailedToMoveDocument : PredefinedResults.Ok;
                }
            }
            catch
            {
                return PredefinedResults.FailedToMoveDocument;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// This overridable hook does nothing here; the public Dispose calls it with true.
        /// </summary>
        public virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// For FileName and GroupSearchBy the stored preference collections are returned. For
        /// KeyIndexes a fresh list is built from the cabinets, one entry per cabinet with Index 0
        /// and an empty label, sorted by cabinet name. Any other type gets an empty collection.
        /// </summary>
        public ObservableCollection<PreferredIndexes> GetPreferences(PreferenceTypes type)
        {
            switch (type)
            {
                case PreferenceTypes.FileName:
                    return _platformService.Settings.FileNamePreferences;
                case PreferenceTypes.GroupSearchBy:
                    return _platformService.Settings.GroupSearchByPreferences;
                case PreferenceTypes.KeyIndexes:
                    var keyIndexValues = _platformService.Settings.CabinetAndIndexes.Cabinets.Select(c =>
                        new PreferredIndexes
                        {
                            Index = 0,
                            IndexLabel = string.Empty,
                            CabinetName = c.Name,
                            CabinetId = c.Id,
                            PreferenceType = (int)PreferenceTypes.KeyIndexes
                        }).OrderBy(c => c.CabinetName).ToList();
                    return new ObservableCollection<PreferredIndexes>(keyIndexValues);
                default:
                    return new ObservableCollection<PreferredIndexes>();
            }
        }

        public void LoadIndexes(PreferredIndexes currentPreference,
            out List<FolderIndexes> folderIndexes, out List<PreferredIndexes> keyIndexes)
        {
            // Starts from the folder indexes of the preference's cabinet; the pseudo indexes added
            // below carry the same cabinet id.
            var indexes = _platformService.Settings.CabinetAndIndexes.FolderIndexes
                .Where(i => i.FolderId == currentPreference.CabinetId).ToList();

            // True only for GroupSearchBy. It relaxes the skip rules for indexes 20 to 24 and
            // index 9 below.
            var enableAutoComplete = currentPreference.PreferenceType == (int)PreferenceTypes.GroupSearchBy;

            switch(currentPreference.PreferenceType)
            {
                // GroupSearchBy gains None, Last Modified Date and Entry Date choices alongside
                // the cabinet's real indexes.
                case (int)PreferenceTypes.GroupSearchBy:
                    indexes.Add(new FolderIndexes
                    {
                        Index = NonIndexPreferences.NoneIndexNumber,
                        DisplayName = NonIndexPreferences.NoneDisplayName,
                        FolderId = currentPreference.CabinetId
                    });
                    indexes.Add(new FolderIndexes
                    {
                        Index = NonIndexPreferences.LastModifiedDateIndexNumber,
                        DisplayName = NonIndexPreferences.LastModifiedDateDisplayName,
                        FolderId = currentPreference.CabinetId
                    });
                    indexes.Add(new FolderIndexes
                    {
                        Index = NonIndexPreferences.EntryDateIndexNumber,
                        DisplayName = NonIndexPreferences.EntryDateDisplayName,
                        FolderId = currentPreference.CabinetId
                    });
                    break;
                case (int)PreferenceTypes.FileName:
                    // FileName gains an original-file-name choice, the only pseudo index here
                    // given an IndexNn value ("Index00").
                    indexes.Add(new FolderIndexes
                    {
                        Index = NonIndexPreferences.OriginalFileNameIndexNumber,
                        DisplayName = NonIndexPreferences.OriginalFileNameDisplayName,
                        FolderId = currentPreference.CabinetId,
                        IndexNn = "Index00"
                    });
                    break;
                case (int)PreferenceTypes.KeyIndexes:
                    break;
            }

            // The key-index output is the stored key preferences for this cabinet, whatever the
            // preference type.
            keyIndexes = _platformService.Settings.KeyIndexesPreferences.Where(i => i.CabinetId == currentPreference.CabinetId).ToList();

            var otherIndexes = new List<FolderIndexes>();
            // Sorting before filtering keeps the output ordered by Index, with the pseudo entries
            // placed wherever their numbers fall.
            var sortedIndexes = indexes.OrderBy(o => o.Index).ToList();

            foreach (var index in sortedIndexes)
            {
                //account for invalid indexes and skip them
                var isInvalidDateRange = (index.Index >= 20 && index.Index <= 24) && !enableAutoComplete;
                // For example, index 22 is kept for GroupSearchBy but dropped for FileName, while
                // 27 and 17 are dropped for every type. Index 9 survives only for GroupSearchBy.
                var isInvalidLinkedData = (index.Index >= 25 && index.Index <= 29);
                var isInvalidCheckBox = index.Index == 17;
                var isInvalidRadioButton = index.Index == 9 && !enableAutoComplete;

                var isSkippable = isInvalidDateRange || isInvalidRadioButton || isInvalidLinkedData || isInvalidCheckBox;

                if (!isSkippable)
                {
                    otherIndexes.Add(index);
                }
            }

            folderIndexes = otherIndexes;
        }

        /// <summary>
        /// For FileName and GroupSearchBy, every stored entry of the cabinet takes the first
        /// selected index and label; selectedIndexes must not be empty there, or First throws. For
        /// KeyIndexes, the cabinet's entries are replaced by the selection. Settings are saved in
        /// every case, even for an unmatched type.
        /// </summary>
        public void UpdateCachedData(PreferredIndexes currentPreference, List<PreferredIndexes> selectedIndexes)
        {
            var preferences = new List<PreferredIndexes>();

            if (currentPreference.PreferenceType == (int)PreferenceTypes.FileName)
            {
                preferences = _platformService.Settings.FileNamePreferences.ToList();
            }
            else if (currentPreference.PreferenceType == (int)PreferenceTypes.GroupSearchBy)
            {
                preferences = _platformService.Settings.GroupSearchByPreferences.ToList();
            }
            else if (currentPreference.PreferenceType == (int)PreferenceTypes.KeyIndexes)
            {
                preferences = _platformService.Settings.KeyIndexesPreferences.ToList();
            }

            if (currentPreference.PreferenceType == (int)PreferenceTypes.GroupSearchBy ||
                currentPreference.PreferenceType == (int)PreferenceTypes.FileName)
            {
                foreach (var item in preferences)
                {
                    if (item.CabinetId == currentPreference.CabinetId)
                    {
                        // Only the first selection is used, so selecting several indexes for these
                        // two types has the same effect as selecting the first one.
                        item.Index = selectedIndexes.First().Index;
                        item.IndexLabel = selectedIndexes.First().IndexLabel;
                    }
                }

                if (currentPreference.PreferenceType == (int) PreferenceTypes.GroupSearchBy)
                {
                    _platformService.Settings.GroupSearchByPreferences = new ObservableCollection<PreferredIndexes>(preferences);

                }
                else
                {
                    _platformService.Settings.FileNamePreferences = new ObservableCollection<PreferredIndexes>(preferences);
                }
            }
            else if (currentPreference.PreferenceType == (int)PreferenceTypes.KeyIndexes)
            {
                // For example, with stored entries for cabinets 1 and 2 and two indexes selected
                // for cabinet 2, cabinet 1's entries are kept and cabinet 2's old entries are
                // replaced by two new ones named after currentPreference.
                var newData = preferences.Where(i => i.CabinetId != currentPreference.CabinetId).ToList();

                newData.AddRange(selectedIndexes.Select(i =>
                    new PreferredIndexes
                    {
                        CabinetName = currentPreference.CabinetName,
                        Index = i.Index,
                        CabinetId = currentPreference.CabinetId,
                        PreferenceType = (int)PreferenceTypes.KeyIndexes,
                        IndexLabel = i.IndexLabel
                    }));

                _platformService.Settings.KeyIndexesPreferences = new ObservableCollection<PreferredIndexes>(newData);
            }

            _platformService.Settings.SaveOtherSettings();
        }

        /// <summary>
        /// Returns nothing on servers without key-index support. Otherwise the cabinet's stored key
        /// preferences are returned, minus any None placeholder, in ascending Index order.
        /// </summary>
        public ObservableCollection<PreferredIndexes> GetKeyIndexesForCabinet(int cabinetId)
        {
            if (!FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion))
                return new ObservableCollection<PreferredIndexes>();

           var keyIndices = _platformService.Settings.KeyIndexesPreferences.Where(
                c => c.CabinetId == cabinetId && c.Index != NonIndexPreferences.NoneIndexNumber);

            return new ObservableCollection<PreferredIndexes>(keyIndices.OrderBy(i => i.Index));
        }

        /// <summary>
        /// Same as GetKeyIndexesForCabinet, but it matches the cabinet name case-insensitively
        /// instead of the id.
        /// </summary>
        public ObservableCollection<PreferredIndexes> GetKeyIndexesForCabinetByName(string cabinetName)
        {
            if (!FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion))
                return new ObservableCollection<PreferredIndexes>();

            var keyIndices = _platformService.Settings.KeyIndexesPreferences.Where(
                c => c.CabinetName.Equals(cabinetName, StringComparison.InvariantCultureIgnoreCase) &&
                     !(c.Index == NonIndexPreferences.NoneIndexNumber));


            return new ObservableCollection<PreferredIndexes>(keyIndices.OrderBy(i => i.Index));
        }

        /// <summary>
        /// Walks the key preferences of the document's cabinet (its Level01Name) in Index order.
        /// Each one takes the value of the first document index whose key matches its label
        /// case-insensitively, and only values with visible text are returned.
        /// </summary>
        public List<string> GetKeyIndexesForTaskDocument(FileItem document)
        {
            var keyValues = new List<string>();

            if (document == null) return keyValues;
            var documentIndexes = document.GetDocumentIndexes(_platformService.Settings);
            if (!documentIndexes.Any()) return keyValues;
            var keyIndexes = GetKeyIndexesForCabinetByName(document.Level01Name);

            if (!keyIndexes.Any()) return keyValues;
            foreach (var preferredIndex in keyIndexes)
            {
                var matchingIndex =
                    documentIndexes.FirstOrDefault(
                        l => l.Key.Equals(preferredIndex.IndexLabel, StringComparison.InvariantCultureIgnoreCase));

                // Blank or missing values are skipped and leave the document's index list
                // untouched.
                if (string.IsNullOrWhiteSpace(matchingIndex.Value)) continue;

                keyValues.Add(matchingIndex.Value);
                // Removing each used entry means a later preference with the same label takes the
                // next matching entry rather than the same one again.
                documentIndexes.Remove(matchingIndex);
            }

            return keyValues;
        }

        /// <summary>
        /// Returns an empty KeyIndexValue array whatever the cabinetId or server version.
        /// </summary>
        public IEnumerable<KeyIndexValue> GetIndexValuesForCabinetFromCache(int cabinetId)
        {
            FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion);

            return new KeyIndexValue[0];
        }

        /// <summary>
        /// Every failure except server incompatibility, including service errors, a null parse
        /// result and exceptions, is reported as FailedToConnect, not with the service's own
        /// message.
        /// </summary>
        public async Task<Result<GetRecentIndexesResponse>> GetIndexValuesForCabinet(GetRecentIndexesRequest args)
        {
            try
            {
                if (!FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion))
                {
                    return new Result<GetRecentIndexesResponse>
                    {
                        Success = false,
                        ErrorMessage = PredefinedResults.ServerIncompatibleWithFunctionality.ErrorMessage,
                        Status = PredefinedResults.ServerIncompatibleWithFunctionality.Status
                    };
                }

                var apiModel = new ApiRequestModel(_platformService, "RECENTINDEXES", args);
                var result = await _lanteRexService.GetApiResponseAsync(apiModel);

                if (!result.Success)
                {
                    return new Result<GetRecentIndexesResponse>
                    {
                        Success = false,
                        ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage,
                        Status = PredefinedResults.FailedToConnect.Status
                    };
                }

                var response = JsonConvert.DeserializeObject<GetRecentIndexesResponse>(result.Value.Payload);

                return response != null ? new Result<GetRecentIndexesResponse>
                {
                    Status = StatusCode.OK,
                    Success = true,
                    Value = response
                } : new Result<GetRecentIndexesResponse>
                {
                    Success = false,
                    ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage,
                    Status = PredefinedResults.FailedToConnect.Status
                };
            }
            catch
            {
                return new Result<GetRecentIndexesResponse>
                {
                    Success = false,
                    ErrorMessage = PredefinedResults.FailedToConnect.ErrorMessage,
                    Status = PredefinedResults.FailedToConnect.Status
                };
            }
        }

        /// <summary>
        /// The steps run in order: size check, connectivity check, token refresh, then "UPLOADS" to
        /// obtain the S3 bucket, key prefix and upload id. After that the file is uploaded with
        /// user and intray tags, and "UPLOADSTATUS" is polled. Any step that fails returns its
        /// result straight away.
        /// </summary>
        public async Task<Result> UploadDocument(LocalFileItem filetoUpload, IntrayProfile selectedIntray,
            Action<double> progressCallBack)
        {
            // Files over 100 MB are rejected before any network call is made.
            if (filetoUpload.IsLargerThan100Mb)
            {
                return PredefinedResults.FailedToUploadDocumentLargerThan100Mb;
            }

            var connectivityResult = _lanteRexService.CheckInternetAccess();

            if (!connectivityResult.Success)
                return connectivityResult;

            //get latest authentication tokens
            var loginResult = await _lanteRexService.LoginAsync();

            if (!loginResult.Success)
                return loginResult;

            //upload
            var apiModel = new ApiRequestModel(_platformService, "UPLOADS", null);
            // This request is posted by the model itself rather than through `_lanteRexService`;
            // its Value supplies the S3 fields used below.
            var result = await apiModel.PostMessageAsync();

            if (!result.Success)
                return result;

            var addFileRequest = new AddFileRequest
            {
                S3BucketName = result.Value.S3BucketName,
                S3KeyPrefix = result.Value.S3KeyPrefix,
                UploadId = result.Value.UploadId,
                FileToUpload = filetoUpload.FullName
            };

            var tags = new Dictionary<string, string>
            {
                {"cognitoUserId", PclEncryption.FromEncrypted(_platformService.Settings.MobileUserName)}
            };

            // The file goes to the chosen intray's FolderId, sent as a tag next to the user id.
            tags.Add("intray", selectedIntray.FolderId.ToString());

            var response = await _lanteRexService.UploadFileAsync(addFileRequest, tags,
                progressCallBack);

            // A cancelled upload (TaskCancelled) is reported as Ok so that cancelling is not shown
            // as an error; other failures pass through.
            if (!response.Success)
            {
                return response.Status == StatusCode.TaskCancelled
                    ? PredefinedResults.Ok
                    : response;
            }

            // Built once and reused for every poll, since the upload id does not change.
            var uploadResultsRequest = new ApiRequestModel(_platformService, "UPLOADSTATUS",
                new DocumentUploadStatusRequest
                {
                    UploadId = addFileRequest.UploadId
                });

            // Polling makes at most three status requests, a second apart, so the server has a
            // moment to process the file. Only a failed request leads to another try; any parsed
            // status other than completed returns at once.
            var canProceed = false;
            var statusRequestCount = 1;

            while (!canProceed)
            {
                var uploadResultsResponse = await _lanteRexService.GetApiResponseAsync(uploadResultsRequest);

                if (uploadResultsResponse.Success)
                {
                    try
                    {
                        var uploadStatusResponse =
                            JsonConvert.DeserializeObject<DocumentUploadResponse>(uploadResultsResponse.Value.Payload);

                        // SuccessfullyAdded ends the loop after tracking. The anti-virus and
                        // intray failures map to their own results, and any other status,
                        // including one not listed, returns FailureConnectingToS3.
                        switch (uploadStatusResponse.UploadStatus)
                        {
                            case DocumentUploadStatus.SuccessfullyAdded:
                                // Sets progress to 1 before anything else, so the progress
                                // callback shows completion.
                                progressCallBack.Invoke(1);
                                canProceed = true;

                                using (var comFunc = new CommonFunctions(_lanteRexService, _platformService))
                                {
                                    // The tracking call uses a new instance built from the same
                                    // two services. Its Value clamps the file size, so a
                                    // 3,000,000,000-byte file reports 2,147,483,647.
                                    await comFunc.TrackEvent(new UserEvent
                                    {
                                        Action = filetoUpload.ActionForAnalytic,
                                        Category = Categories.Document,
                                        Label = filetoUpload.Extension,
                                        Value = filetoUpload.FileSize > int.MaxValue
                                            ? int.MaxValue
                                            : Convert.ToInt32(filetoUpload.FileSize)
                                    });
                                }

                                break;
                            case DocumentUploadStatus.FailedAntiVirusCheck:
                                return PredefinedResults.FailedAntiVirusCheck;
                            case DocumentUploadStatus.FailedToAddToIntray:
                                return PredefinedResults.FailedToAddToIntray;
                            default:
                                return PredefinedResults.FailureConnectingToS3;
                        }
                    }
                    catch (Exception)
                    {
                        // An unparseable status payload also counts as FailureConnectingToS3 and
                        // is not retried.
                        return PredefinedResults.FailureConnectingToS3;
                    }
                }

                // A trace with only failed requests: after request 1 the count is 1 and rises to
                // 2; after request 2 it rises to 3; after request 3 this check returns
                // FailedToAddToTimedOut.
                if (statusRequestCount >= 3 && !canProceed)
                {
                    // Progress is forced to 1 on timeout too, so the progress display finishes.
                    progressCallBack.Invoke(1);
                    return PredefinedResults.FailedToAddToTimedOut;
                }

                statusRequestCount++;
                // The delay is skipped once the upload has succeeded, so the loop exits without
                // waiting.
                if (!canProceed)
                    await Task.Delay(1000);
            }

            // Reached only after a SuccessfullyAdded status; all other outcomes return inside the
            // loop.
            return PredefinedResults.Ok;
        }
    }
}
