using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A page of an operation template: its title and its fields.
    /// </summary>
    public class Category
    {
        public string category { get; set; }

        public ObservableCollection<Input> Inputs { get; set; } = new ObservableCollection<Input>();

        /// <summary>
        /// Valid when every visible field is valid or optional.
        /// </summary>
        public bool IsValid => GetRenderableInputs().Where(i => i.Visible)
            .All(i => i.IsValid == EnumValidationStatus.Valid || i.IsValid == EnumValidationStatus.Optional);

        /// <summary>
        /// The fields the converter could create (an unsupported type gives null).
        /// </summary>
        public List<Input> GetRenderableInputs()
        {
            return Inputs?.Where(i => i != null).ToList() ?? new List<Input>();
        }
    }
}
