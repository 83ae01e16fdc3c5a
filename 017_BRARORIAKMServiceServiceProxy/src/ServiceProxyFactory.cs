/*
 * Maps a requested contract interface to a new WCF client instance that uses its configured
 * default endpoint.
 */
using System;
namespace BRARORIA.KM.Service.ServiceProxy
{
    public static class ServiceProxyFactory
    {
        public static T GetService<T>()
        {
            object t;
            // The match uses only the simple type name, so the namespace of T is ignored.
            switch (typeof(T).Name)
            {
                case "IDocumentService":
                    t = new DocumentServiceClient();
                    break;
                case "IHomePageService":
                    t = new HomePageServiceClient();
                    break;
                case "IKMManagerService":
                    t = new KMManagerServiceClient();
                    break;
                case "IPermissionService":
                    t = new PermissionServiceClient();
                    break;
                case "IUserScoreService":
                    t = new UserScoreServiceClient();
                    break;
                default:
                    // Any other name throws, with the requested name in the message.
                    throw new Exception(string.Format("接口[{0}]不存在对应服务.", typeof(T).Name));
            }
            // Each call returns a new instance; the caller owns it and must close it.
            return (T)t; 
        }
    }
}
