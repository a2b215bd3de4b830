/*
 * Looks up the panel icon from the assembly's embedded resources. A single ResourceManager is
 * created on first use and reused afterwards. GetIcon asks that manager for the object whose name
 * comes from PanelStrings.PanelIconName and casts it to an Icon, using whatever Culture was last
 * set; null, the default, means the current UI culture.
 */
namespace Annotations {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class IconResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal IconResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The null check takes no lock, so two threads racing here may each build a
                // manager; either one works, and the last one assigned wins.
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Annotations.IconResources", typeof(IconResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Icon GetIcon() {
            object obj = ResourceManager.GetObject(Localization.PanelStrings.PanelIconName(), resourceCulture);
            // The cast throws InvalidCastException if the resource is not an Icon; a missing
            // resource yields null, which casts to null.
            return ((System.Drawing.Icon)(obj));
        }
    }
}
