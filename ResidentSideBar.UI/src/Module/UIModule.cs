/*
 * Loads this UI assembly's image resource dictionary into the application's merged resources. When
 * the module initializes, it also publishes the side slip bar view model's singleton in the
 * composition container as the IRegister service.
 */
using System;
using System.Windows;
using Sytazo.Composition;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.UI.SideSlipBar;

namespace ResidentSideBar.UI.Module
{
    [Module]
    public class UIModule : IModule
    {
        public void Initialize()
        {
            LoadResource();
            //依赖重输出注册类
            Container.Current.Set((IRegister)SideSlipBarViewModel.Instance);
        }

        private void LoadResource()
        {
            var resourceDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/ResidentSideBar.UI;component/Resource/ImageResources.xaml", UriKind.RelativeOrAbsolute)
            };
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }
    }
}
