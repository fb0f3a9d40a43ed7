/*
 * Holds string keys named after pages and registers the view model types with the MvvmLight
 * SimpleIoc default container. Registration happens in the static constructor, so it runs once,
 * before the first instance is created or any static key field is read. The instance constructor
 * adds nothing.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Helpers;
using LanteRex.ViewModels;

namespace LanteRex.Model
{
  /// <summary>
  /// Instances carry no state; everything lives in static fields and in the shared container.
  /// </summary>
  public class ViewModelLocator
  {
    /// <summary>
    /// Each value repeats its own field name except OtherIntraysDocumentsPage, which holds
    /// "OtherIntraysDocuments". The keys are static readonly rather than const, so reading any of
    /// them triggers the static constructor.
    /// </summary>
    public static readonly string ConnectPageKey = "ConnectPageKey";
    public static readonly string ScanCodePageKey = "ScanCodePageKey";

    public static readonly string RecentsPageKey = "RecentsPageKey";

    public static readonly string MyTasksPageKey = "MyTasksPageKey";
    public static readonly string TasksDetailsPageKey = "TasksDetailsPageKey";
    public static readonly string TaskActionsPageKey = "TaskActionsPageKey";
    public static readonly string NewTaskFormPage = "NewTaskFormPage";
    public static readonly string SelectTaskReasonPage = "SelectTaskReasonPage";
    public static readonly string TaskAssignToPage = "TaskAssignToPage";
    public static readonly string TaskFilesPage = "TaskFilesPage";

    public static readonly string TabsPageKey = "TabsPageKey";
    public static readonly string DocumentPageKey = "DocumentPageKey";
    public static readonly string SettingsPageKey = "SettingsPageKey";

    public static readonly string SearchCabinetsPage = "SearchCabinetsPage";
    public static readonly string SearchResultsHomeView = "SearchResultsHomeView";
    public static readonly string SearchResultsPage = "SearchResultsPage";
    public static readonly string SearchKeyIndexValuesPage = "SearchKeyIndexValuesPage";
    public static readonly string SearchModifiedDateOptionsModalPage = "SearchModifiedDateOptionsModalPage";

    public static readonly string PreferencePageKey = "PreferencePageKey";
    public static readonly string SelectIndexesPageKey = "SelectIndexesPageKey";
    public static readonly string DocumentIndexesPageKey = "DocumentIndexesPageKey";
    public static readonly string FilesPageKey = "FilesPageKey";
    public static readonly string MyIntrayPageKey = "MyIntrayPageKey";
    public static readonly string EmailAttachmentListPageKey = "EmailAttachmentListPageKey";
    public static readonly string OtherIntraysPage = "OtherIntraysPage";
    public static readonly string OtherIntraysModalPage = "OtherIntraysModalPage";
    public static readonly string OtherIntraysDocumentsPage = "OtherIntraysDocuments";
    public static readonly string AddFileModalPage = "AddFileModalPage";

    /// <summary>
    /// Register&lt;T&gt; with no arguments maps the concrete type for later resolution and does not
    /// build an instance yet.
    /// </summary>
    static ViewModelLocator()
    {
      // The calls run in order inside one try block. An exception from any call skips every
      // registration after it, and the catch discards that exception without logging.
      try
      {
        SimpleIoc.Default.Register<DocumentViewModel>();
        SimpleIoc.Default.Register<PreferencesViewModel>();
        SimpleIoc.Default.Register<SelectIndexesViewModel>();
        SimpleIoc.Default.Register<RecentsViewModel>();
        SimpleIoc.Default.Register<TasksViewModel>();
        SimpleIoc.Default.Register<TaskDetailsViewModel>();
        SimpleIoc.Default.Register<TaskActionsViewModel>();
        SimpleIoc.Default.Register<NewTaskFormViewModel>();
        SimpleIoc.Default.Register<SelectTaskReasonViewModel>();        
        SimpleIoc.Default.Register<TaskAssignToViewModel>();
        SimpleIoc.Default.Register<TaskFilesViewModel>();
        SimpleIoc.Default.Register<SettingsViewModel>();
        SimpleIoc.Default.Register<TabsViewModel>();        
        SimpleIoc.Default.Register<SearchCabinetsViewModel>();
        SimpleIoc.Default.Register<SearchResultsViewModel>();
        SimpleIoc.Default.Register<SearchKeyIndexValuesViewModel>();
        SimpleIoc.Default.Register<SearchResultsViewModel>();
        SimpleIoc.Default.Register<ConnectViewModel>();
        SimpleIoc.Default.Register<ScanCodeViewModel>();
        SimpleIoc.Default.Register<OtherIntraysDocumentsViewModel>();
        SimpleIoc.Default.Register<EmailAttachmentListViewModel>();
        SimpleIoc.Default.Register<DocumentIndexesViewModel>();
        SimpleIoc.Default.Register<FilesViewModel>();
        SimpleIoc.Default.Register<MyIntrayViewModel>();        
        SimpleIoc.Default.Register<OtherIntraysViewModel>();
        SimpleIoc.Default.Register<OtherIntraysModalViewModel>();
        SimpleIoc.Default.Register<SearchModifiedDateOptionsViewModel>();
        SimpleIoc.Default.Register<AddFileModalViewModel>();
      }
      catch (Exception)
      {
        // Ignored
      }
    }

    /// <summary>
    /// Public parameterless constructor; the first instance created runs the static constructor if
    /// no key has been read yet.
    /// </summary>
    public ViewModelLocator()
    {
    }
  }
}
