/*
 * A SettingID paired with its string SettingValue and Notes.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Setting
    {
        public int SettingID { get; set; }
        public string SettingValue { get; set; }
        public string Notes { get; set; }
    }
}
