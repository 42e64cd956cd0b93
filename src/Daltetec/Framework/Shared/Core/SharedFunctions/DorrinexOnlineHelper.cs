/*
 * Opens a client's dashboard link by creating a fresh WizardHelper on each call and passing it the
 * client id.
 */
using DRAVABEX.Data;
using DRAVABEX.Applications.Portal.CpmWizardServiceAgreements;
namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class DorrinexOnlineHelper
    {
        private static IAkteDbBo _AkteDbBo = new AkteDbBo();

        public static void OpenLinkClientDashboard(int idClient)
        {
            IWizardHelper wizardHelper = new WizardHelper();
            wizardHelper.OpenLinkClientDashboard(idClient);
        }
    }
}
