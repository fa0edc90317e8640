using Garrora.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The distribution board library items (TAuxiliaryData of type DBBoard, each a property map
    /// with a "DistributionBoards" list) shown by the board designer and library windows, with the
    /// designer's zoom.
    /// </summary>
    public class DistributionBoardLibraryModel : INotifyPropertyChanged
    {
        private double _Zoom = 1;
        private BoardContainer _SelectedBoard;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string pName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pName));
        }

        public ObservableCollection<BoardContainer> DBoardList { get; private set; } = new ObservableCollection<BoardContainer>();

        public BoardContainer SelectedBoard
        {
            get { return _SelectedBoard; }
            set { _SelectedBoard = value; RaisePropertyChanged("SelectedBoard"); }
        }

        /// <summary>
        /// Bound two way to the designer's zoom slider.
        /// </summary>
        public double Zoom
        {
            get { return _Zoom; }
            set
            {
                if (_Zoom != value)
                {
                    _Zoom = value;
                    RaisePropertyChanged("Zoom");
                }
            }
        }

        /// <summary>
        /// Lists the library items without their Data and Data2; BoardContainer.LoadData reads
        /// them when an item is opened.
        /// </summary>
        public void LoadDBList()
        {
            DBoardList.Clear();
            foreach (TAuxiliaryData item in TAuxiliaryData.GetList_NODATA(new TAuxiliaryData.eAuxiliaryDataType[] { TAuxiliaryData.eAuxiliaryDataType.DBBoard }))
            {
                DBoardList.Add(new BoardContainer(item, false));
            }
        }
    }

    /// <summary>
    /// One distribution board library item in the designer's list.
    /// </summary>
    public class BoardContainer
    {
        private bool dataLoaded;

        public TAuxiliaryData AuxData { get; private set; }

        public string Description { get { return AuxData.Description; } }

        public BoardContainer(TAuxiliaryData auxData)
            : this(auxData, true)
        {
        }

        /// <summary>
        /// dataLoaded is false for an item listed without its Data and Data2.
        /// </summary>
        internal BoardContainer(TAuxiliaryData auxData, bool dataLoaded)
        {
            this.AuxData = auxData;
            this.dataLoaded = dataLoaded;
        }

        /// <summary>
        /// Reads the whole record (Data and Data2) once, for an item that was listed without them.
        /// </summary>
        public void LoadData()
        {
            if (!dataLoaded)
            {
                var full = new TAuxiliaryData(AuxData.ID, TBase.eReadOptions.Active);
                // Filling in what was not read is no edit of the record.
                AuxData.DisablePropertyChangeChecks = true;
                AuxData.Data = full.Data;
                AuxData.Data2 = full.Data2;
                AuxData.DisablePropertyChangeChecks = false;
                dataLoaded = true;
            }
        }
    }
}
