/*
 * Names a target field and the section it belongs to. Setting Section trims and lowercases it and
 * stores the matching EnumSection in SectionParsed; any unrecognised name, such as "items", gives
 * None.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class Mapping
    {
        private string _section = string.Empty;
        EnumSection _sectionParsed;
        public string Section
        { 
            get => _section;

            set
            { 
                // A null value throws here, because Trim is called without a check.
                _section = value.Trim().ToLower(); 
                switch (_section)
                {
                    case "document":
                        _sectionParsed = EnumSection.Document;
                        break;
                    case "event":
                        _sectionParsed = EnumSection.Event;
                        break;
                    case "item":
                        _sectionParsed = EnumSection.Item;
                        break;
                    case "header":
                        _sectionParsed = EnumSection.Header;
                        break;
                    default:
                        _sectionParsed = EnumSection.None;
                        break;
                }
            }
        }

        public string Field { get; set; }

        /// <summary>
        /// Read-only; it changes only through the Section setter.
        /// </summary>
        public EnumSection SectionParsed
        {
            get => _sectionParsed;
        }
    }
}
