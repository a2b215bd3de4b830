/*
 * Registers a dockable panel type, with an icon and a localized title, when Rhino loads the
 * plug-in, and closes that panel at shutdown before the base shutdown runs.
 */
using System;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

namespace HotReloadDemo2
{
    public class HotReloadDemoPlugin2 : Rhino.PlugIns.PlugIn
    {
        public HotReloadDemoPlugin2()
        {
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // An exception from the icon lookup, the title lookup or the registration is caught
            // here; its message is appended to a localized prefix, echoed to the command line, and
            // reported as a failed load with a dialog.
            try
            {
                var icon = Annotations.IconResources.GetIcon();
                var panelTitle = Localization.PanelStrings.PanelCategoryName();
                
                Panels.RegisterPanel(
                    this,
                    typeof(MyDockablePanel),
                    panelTitle,
                    icon);
                    
                return LoadReturnCode.Success;
            }
            catch (Exception ex)
            {
                errorMessage = Localization.PanelStrings.ErrorLoadingPlugin() + ex.Message;
                RhinoApp.WriteLine(errorMessage);
                return LoadReturnCode.ErrorShowDialog;
            }
        }

        protected override void OnShutdown()
        {
            MyDockablePanel.ClosePanel();
            base.OnShutdown();
        }
    }
}
