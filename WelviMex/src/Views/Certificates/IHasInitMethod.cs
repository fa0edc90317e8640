/*
 * Contract for types set up with a WizardModel through one Init call.
 */
using WelviMex.Models;

namespace WelviMex.Views.Certificates
{
    public interface IHasInitMethod
    {
        void Init(WizardModel model);
    }
}
