/*
 * Base for the view models: raises PropertyChanged either with an explicit name or with the
 * calling member's name, forwards a separate DataChanged event, and exposes the shared page flow
 * direction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Xamarin.Forms.Internals;

namespace Runner.Dispatch.Lannevel
{
    /// <summary>
    /// Preserve with AllMembers keeps every member from being removed by the Xamarin linker, so
    /// binding by name still finds them.
    /// </summary>
    [Preserve(AllMembers = true)]
    [DataContract]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler DataChanged;
        public BaseViewModel()
        {
            
        }

        public virtual void OnDataChanged(Object sender, EventArgs e)
        {
            DataChanged?.Invoke(sender, e);
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Read fresh from Shared.Main on each access; nothing here raises a change for it.
        /// </summary>
        public Xamarin.Forms.FlowDirection PageDirection =>

        Shared.Main.GetFlowDirection();

    }
}
