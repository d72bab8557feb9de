/*
 * Keeps named values in an observable collection so that bound WPF views refresh whenever entries
 * are added or removed.
 */
using System.Collections.ObjectModel;

namespace DataSystemCOMWPFAP
{
    public class DataSystemValueList : ObservableCollection<DataSystemValue>
    {
    }

    public class DataSystemValue
    {
        public string ValueName { get; set; }

        public DataSystemValue()
        {
            ValueName = "";
        }

        public DataSystemValue(string valueName)
        {
            ValueName = valueName;
        }
    }
}
