using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using static Evribex.Tracking.Logistic.Mobile.DynamicPropertiesOperation;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A field whose value is chosen from a list: documents, products, unit types, business entities of one type,
    /// or the options the template lists.
    /// </summary>
    public class InputAutoCompleteViewModel : Input
    {
        private Option _selectedOptionItem;

        public InputAutoCompleteViewModel(PayloadEntityType payloadEntityType)
        {
            PayloadEntityType = payloadEntityType;
        }

        public PayloadEntityType PayloadEntityType { get; }

        public bool SelfTransport { get; set; }

        public List<Option> Options { get; set; } = new List<Option>();

        public Option SelectedOptionItem
        {
            get => _selectedOptionItem;
            set
            {
                _selectedOptionItem = value;
                RaiseCurrentPropertyChanged();
                RaisePropertyChanged(nameof(Text));
                PayloadValue = value?.Tag ?? value?.Code;
            }
        }

        /// <summary>
        /// What the field's entry shows: the chosen option.
        /// </summary>
        public string Text => SelectedOptionItem?.Value ?? string.Empty;

        /// <summary>
        /// The active business entities of the field's type.
        /// </summary>
        public List<RBusinessEntity> GetBusinessEntities()
        {
            var realm = App.Current.Context.Realm;
            return realm.All<RBusinessEntity>().Where(b => !b.IsDeleted).ToList()
                .Where(b => b.BusinessEntityTypeId == PayloadEntityType.SubType).OrderBy(b => b.Name).ToList();
        }

        /// <summary>
        /// Fills the options from the items; a mandatory field left with no option (when required is set) cannot be
        /// filled, so the template's master data is missing.
        /// </summary>
        public OperationStatus Initialize<T>(List<T> items, bool required)
        {
            Options = items.Select(ToOption).ToList();
            if (DefaultValue != null && !(DefaultValue is string))
                SelectedOptionItem = Options.FirstOrDefault(o => Equals(o.Tag, DefaultValue));
            return required && Mandatory && !Options.Any() ? OperationStatus.MissingTemplateData : OperationStatus.IntermediateElementLoadingOk;
        }

        private Option ToOption<T>(T item)
        {
            return item switch
            {
                RBusinessEntity b => new Option { Key = b.Id.ToString(), Code = b.Code, Name = b.Name, Tag = b, BusinessEntityTags = b.Tags },
                RDocument d => new Option { Key = d.DocumentNumber, Code = d.DocumentNumber, Name = d.DocumentNumber, Tag = d },
                ProductDefinition p => new Option { Key = p.ProductId.ToString(), Code = p.ProductCode, Name = p.Description, Tag = p, Barcodes = p.Barcodes },
                UnitType u => new Option { Key = u.Name, Code = u.Name, Name = u.NameLocalized, Tag = u },
                _ => new Option { Key = item?.ToString(), Code = item?.ToString(), Name = item?.ToString(), Tag = item },
            };
        }

        /// <summary>
        /// Picks the option whose code, key or one of whose barcodes is the value (a scanned or typed code).
        /// </summary>
        public override void SetValue(object value)
        {
            string code = value?.ToString();
            SelectedOptionItem = string.IsNullOrEmpty(code) ? null : Options.FirstOrDefault(o =>
                string.Equals(o.Code, code, StringComparison.OrdinalIgnoreCase) || o.Key == code || (o.Barcodes?.Contains(code) ?? false));
        }

        public override void ApplyValidation(bool force)
        {
            var prevValidStatus = IsValid;
            if (SelectedOptionItem == null)
                IsValid = Mandatory ? EnumValidationStatus.Invalid : EnumValidationStatus.Optional;
            else
                IsValid = EnumValidationStatus.Valid;
            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);
            if (force || prevValidStatus != IsValid)
                RaisePropertyValidStatusChanged();
        }
    }
}
