// Stand-in for the absent vendor framework: property-change event arguments carrying old/new values and sub-changes.
using System;

namespace AstraSW.Common.Events
{
    public class PropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public PropertyChangedEventArgs(string propertyName, object newValue = null, object oldValue = null)
            : base(propertyName)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public object NewValue { get; }

        public object OldValue { get; }
    }

    public class SubPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public SubPropertyChangedEventArgs(string parentPropertyName, object sender, EventArgs subArguments)
            : base(Combine(parentPropertyName, subArguments),
                   (subArguments as PropertyChangedEventArgs)?.NewValue,
                   (subArguments as PropertyChangedEventArgs)?.OldValue)
        {
            ParentPropertyName = parentPropertyName;
            Sender = sender;
            SubArgs = subArguments;
        }

        public string ParentPropertyName { get; }

        public object Sender { get; }

        public EventArgs SubArgs { get; }

        public object SubSender()
        {
            return Sender;
        }

        public EventArgs SubArguments()
        {
            return SubArgs;
        }

        private static string Combine(string parent, EventArgs sub)
        {
            var name = (sub as System.ComponentModel.PropertyChangedEventArgs)?.PropertyName;
            return string.IsNullOrEmpty(name) ? parent : parent + "." + name;
        }
    }

    public class IndexedItemsChangedEventArgs<T> : PropertyChangedEventArgs
    {
        public IndexedItemsChangedEventArgs(string propertyName, T index, object newValue, object oldValue)
            : base(propertyName, newValue, oldValue)
        {
            Index = index;
        }

        public T Index { get; }
    }
}
