// Plain stand-in for the DRAVABEX portal helper of another application: it opens nothing and
// only writes the client dashboard link it would open to the trace.
using System.Diagnostics;

namespace DRAVABEX.Data
{
    public interface IAkteDbBo
    {
    }

    public class AkteDbBo : IAkteDbBo
    {
    }
}

namespace DRAVABEX.Applications.Portal.CpmWizardServiceAgreements
{
    public interface IWizardHelper
    {
        void OpenLinkClientDashboard(int idClient);
    }

    public class WizardHelper : IWizardHelper
    {
        public void OpenLinkClientDashboard(int idClient)
        {
            Trace.WriteLine("Portal client dashboard: client " + idClient);
        }
    }
}
