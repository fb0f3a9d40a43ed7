/*
 * A bindable holder for a cabinet index entry's label, number and selection flag, each of which
 * raises a change notification when set.
 */
using System;
namespace LanteRex.ViewModels
{
    public class CabinetIndexViewModel : BaseViewModel
    {
        private bool _isSelected;
        private int _index;
        private string _indexLabel;

        /// <summary>
        /// Every setter raises its notification even when the new value equals the old one.
        /// </summary>
        public string IndexLabel
        {
            get => this._indexLabel;
            set
            {
                this._indexLabel = value; RaisePropertyChanged(() => this.IndexLabel);
            }
        }
        public int Index
        {
            get => this._index;
            set
            {
                this._index = value; RaisePropertyChanged(() => this.Index);
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                this._isSelected = value; RaisePropertyChanged(() => this.IsSelected);
            }
        }
    }
}
