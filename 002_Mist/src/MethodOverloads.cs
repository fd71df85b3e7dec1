/*
 * Supplies the overload list shown by AvalonEdit's overload insight window. Each overload's
 * signature is the header, its description is the content, and a one-based "n of m" label is
 * given; all three are derived from SelectedIndex. Setting SelectedIndex raises change
 * notifications for itself and all three derived properties, so a window bound to them refreshes
 * together.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using AvalonDock;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Mist
{
    public class MethodOverloads : IOverloadProvider, INotifyPropertyChanged
    {
        OverloadInsightWindow Window;

        List<Overload> Overloads;
        /// <summary>
        /// Starts on the first overload.
        /// </summary>
        int InternalSelectedIndex = 0;
        
        public MethodOverloads(List<Overload> overloads, OverloadInsightWindow window)
        {
            Window = window;
            Overloads = overloads;
        }

        public int Count { get { return Overloads.Count; } }

        public object CurrentContent { get { return Overloads[SelectedIndex].Description; } }
        public object CurrentHeader { get { return Overloads[SelectedIndex].Signature; } }
        /// <summary>
        /// One-based for display: index 0 of three overloads reads "1 of 3".
        /// </summary>
        public string CurrentIndexText { get { return (SelectedIndex + 1).ToString() + " of " + Count.ToString(); } }

        public int SelectedIndex
        {
            get { return InternalSelectedIndex; }
            set
            {
                // Stored as given; each derived property reads it on its next get.
                InternalSelectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                OnPropertyChanged("CurrentContent");
                OnPropertyChanged("CurrentHeader");
                OnPropertyChanged("CurrentIndexText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one name when anyone is subscribed.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
