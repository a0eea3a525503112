using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation.Regions;

namespace HWiNFO_Monitor.ViewModels
{
    /// <summary>
    /// Menu buttons pass a navigation name registered in App.RegisterTypes; the page is shown in
    /// ContentRegion.
    /// </summary>
    public class MenuControlViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;

        public DelegateCommand<string> NavigateCommand { get; }

        public MenuControlViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            NavigateCommand = new DelegateCommand<string>(Navigate);
        }

        private void Navigate(string name)
        {
            _regionManager.RequestNavigate("ContentRegion", name);
        }
    }
}
