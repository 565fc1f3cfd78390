/*
 * Holds one tab of a graph view: its list of data points, title, position and selection state.
 * TabName, IsSelected and TabIndex raise property-changed notices for bindings. Replacing
 * ListPoint raises none, so a view bound to it will not pick up a new list on its own.
 */
using System;
using System.Collections.Generic;
using WelmeBex.Bluetooth;
using WelmeBex.Models;
using Xamarin.Forms;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.ViewModels.Base;


namespace WelmeBex.ViewModels
{
    public class GraphModeModel : BaseViewModel
    {
        private List<GraphDatatPoint> _listPoint;

        public List<GraphDatatPoint> ListPoint
        {
            get { return _listPoint; }
            set { _listPoint = value; }
        }

        private String _tabName;
        public String TabName
        {
            get { return _tabName; }
            set
            {
                _tabName = value;
                PushPropertyChanged("TabName");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // A notice is raised only on a real change, so setting the same selection again
                // raises nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    _isSelected = value; PushPropertyChanged("IsSelected");
                }
            }
        }

        private int _tabIndex;
        public int TabIndex
        {
            get { return _tabIndex; }
            set
            {
                // As with IsSelected, assigning the current index raises no notice.
                if (value != _tabIndex)
                {
                    _tabIndex = value;
                    _tabIndex = value; PushPropertyChanged("TabIndex");
                }
            }
        }


    }
}
