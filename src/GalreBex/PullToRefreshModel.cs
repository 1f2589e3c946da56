using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The binding context of a page's pull-to-refresh: the command runs RefreshAction off the main
    /// thread, or refreshes the whole navigation stack when there is none, and IsBusy shows the
    /// spinner meanwhile.
    /// </summary>
    public class PullToRefreshModel : INotifyPropertyChanged
    {
        private bool _IsBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public Action RefreshAction { get; set; }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                _IsBusy = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand { get; }

        public PullToRefreshModel()
        {
            RefreshCommand = new Command(async () => await Refresh());
        }

        private async Task Refresh()
        {
            IsBusy = true;
            try
            {
                if (RefreshAction != null)
                    await Task.Run(RefreshAction);
                else
                    await NavHelper.RefreshNavStack();
            }
            catch (Exception e)
            {
                Logger.Error(e, "PullToRefreshModel: the refresh failed.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
