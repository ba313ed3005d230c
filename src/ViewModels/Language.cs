/*
 * Pairs a LanguageID string with a LanguageName.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Language
    {

        public string LanguageID { get; set; }
        public string LanguageName { get; set; }
        
    }
}
