#pragma warning disable 1591

    namespace Evribex.Library.Mobile.Scanner.Collection.Droid {
        
        
        /// <summary>
        ///  Fake class for resources
        /// </summary>
        public partial class Resource {
            
            public partial class Style {
                
                private Style() {
                }
            }
        }
    }
#pragma warning restore 1591
