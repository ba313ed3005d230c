// Stand-in for the EntryValidator library's behaviour (no registry serves it), written from
// LoginPage's use of it: IsNumber and Validate().
using System.Linq;
using Xamarin.Forms;

namespace EntryValidator.Behaviors
{
    /// <summary>
    /// Validate() rejects empty or blank text, and text that is not all digits when IsNumber is
    /// set; a rejected entry is marked with a red background until it validates again.
    /// </summary>
    public class EntryValidatorBehavior : Behavior<Entry>
    {
        public static readonly Color InvalidColor = Color.MistyRose;

        Entry entry;

        public bool IsNumber { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            entry = bindable;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            entry = null;
            base.OnDetachingFrom(bindable);
        }

        public bool Validate()
        {
            string text = entry?.Text;
            bool valid = !string.IsNullOrWhiteSpace(text) && (!IsNumber || text.Trim().All(char.IsDigit));
            if (entry != null)
                entry.BackgroundColor = valid ? Color.Default : InvalidColor;
            return valid;
        }
    }
}
