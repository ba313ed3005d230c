/*
 * Empty view model that adds nothing to the base change events.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class CallOrSMSViewModel : BaseViewModel
    {
        
        public CallOrSMSViewModel()
        {

        }

    }
}
