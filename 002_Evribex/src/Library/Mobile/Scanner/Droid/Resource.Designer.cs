#pragma warning disable 1591

namespace Evribex.Library.Mobile.Scanner.Droid {
    
    
    /// <summary>
    ///  Defines references of android resources in this module
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
