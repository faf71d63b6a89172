/*
 * Updates the Android runtime's resource ID values when this class is first used.
 */
#pragma warning disable 1591

namespace JalraTo.Droid {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        /// <summary>
        /// A static constructor runs once, before the first use of any Resource member.
        /// </summary>
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
