// Stand-in for the KM services' server (IDocumentService, IHomePageService, IKMManagerService,
// IPermissionService, IUserScoreService), which is not in the code: a self-hosted WCF service over
// an in-memory store. It listens with basicHttpBinding at the address of each client endpoint in
// the calling program's config (system.serviceModel/client), so the program's own config is the
// setting that points its clients at it, on this machine. Rows that no operation writes (users and
// their positions, credentials, organisations, jobs, permissions, the dictionary and navigation
// trees, workflow definitions) are put in the store by the host's caller.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Messages;

namespace KMService
{
    public class KMServiceHost : ServiceHost
    {
        public KMServiceHost(KMStore store)
            : base(new KMService(store))
        {
            var clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            foreach (ChannelEndpointElement endpoint in clients.Endpoints)
            {
                AddServiceEndpoint(endpoint.Contract, new BasicHttpBinding(), endpoint.Address);
            }
        }
    }

    /// <summary>The five services over one store; calls are served one at a time.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public partial class KMService
    {
        readonly KMStore store;

        public KMService(KMStore store)
        {
            this.store = store;
        }

        /// <summary>One page of the rows, with the count of them all.</summary>
        static ManyResponse<T> Many<T>(IEnumerable<T> rows, int pageIndex, int pageSize)
        {
            var list = rows.ToList();
            return new ManyResponse<T> { Body = KMStore.Page(list, pageIndex, pageSize), RowCount = list.Count };
        }

        static Response<T> One<T>(T body)
        {
            return new Response<T> { Body = body };
        }

        string UserName(Guid userID)
        {
            return store.Find<UserInfo>(userID)?.Name;
        }
    }
}
