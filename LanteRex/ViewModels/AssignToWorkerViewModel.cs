/*
 * Presents one AssignToWorker model for binding by reading and writing its fields directly, so the
 * model is the only store of the values. Only IsSelected raises a change notification. The other
 * setters change the model silently.
 */
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.MobileService.Shared.Response;
using LanteRex.Core.Models;

namespace LanteRex.ViewModels
{
    public class AssignToWorkerViewModel : BaseViewModel
    {
        private AssignToWorker _model;
        /// <summary>
        /// The model is kept by reference, so edits made through this wrapper are visible to every
        /// holder of the same model.
        /// </summary>
        public AssignToWorkerViewModel(AssignToWorker model)
        {
            _model = model;
        }

        public int WorkerType
        {
            get => _model.WorkerType;
            set => _model.WorkerType = value;
        }

        public string WorkerName
        {
            get => _model.WorkerName;
            set => _model.WorkerName = value;
        }

        public int WorkerId
        {
            get => _model.WorkerId;
            set => _model.WorkerId = value;
        }

        /// <summary>
        /// Initials and ColorGroup are read-only here and come straight from the model.
        /// </summary>
        public string Initials
        {
            get => _model.Initials;
        }
        public string ColorGroup
        {
            get => _model.ColorGroup;
        }

        public bool IsSelected
        {
            get => _model.IsSelected;
            set
            {
                _model.IsSelected = value;
                RaisePropertyChanged(() => this.IsSelected);
            }
        }
    }
}
