/*
 * Acts as the client-side WCF proxy for the knowledge-base management contract, covering cabinets,
 * folders and the data dictionary. Every method passes its request unchanged to the ClientBase
 * channel and returns the service's reply. The constructors only choose where the endpoint,
 * binding and address come from.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Channels;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Messages;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
namespace BRARORIA.KM.Service.ServiceProxy
{
	/// <summary>
	/// ServiceProxyFactory builds this through the parameterless constructor, which reads the
	/// IKMManagerService endpoint from configuration.
	/// </summary>
	internal class KMManagerServiceClient : ClientBase<IKMManagerService>, IKMManagerService
	{
        public KMManagerServiceClient()
        {
        }
        public KMManagerServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }
        public KMManagerServiceClient(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
        }
        public KMManagerServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
        }
        public KMManagerServiceClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
        }
        #region 知识库管理
         
        /// <summary>
        /// Cabinet and folder methods share one pattern: a criteria-based list, a single fetch, a
        /// save that returns a Guid, and a state change that returns a bool.
        /// </summary>
        public ManyResponse<CabinetInfo> GetCabinetList(Request<GetCabinetListCriteria> request)
        {
            return base.Channel.GetCabinetList(request);
        }

        public Response<CabinetInfo> GetCabinetInfo(Request<GetCabinetInfoCriteria> request)
        {
            return base.Channel.GetCabinetInfo(request);
        }

        public Response<Guid> SaveCabinetInfo(Request<CabinetInfo> request)
        {
            return base.Channel.SaveCabinetInfo(request);
        }

        /// <summary>
        /// Takes the same SetStateInfo type as SetFolderState, so one state payload shape serves
        /// both entities.
        /// </summary>
        public Response<bool> SetCabinetState(Request<SetStateInfo> request)
        {
            return base.Channel.SetCabinetState(request);
        }
        #endregion

        #region 目录管理

        public ManyResponse<FolderInfo> GetFolderList(Request<GetFolderListCriteria> request)
        {
            return base.Channel.GetFolderList(request);
        }

        public Response<FolderInfo> GetFolderInfo(Request<GetFolderInfoCriteria> request)
        {
            return base.Channel.GetFolderInfo(request);
        }

        public Response<Guid> SaveFolderInfo(Request<FolderInfo> request)
        {
            return base.Channel.SaveFolderInfo(request);
        }

        public Response<bool> SetFolderState(Request<SetStateInfo> request)
        {
            return base.Channel.SetFolderState(request);
        }

        #endregion

        #region 数据字典管理

        /// <summary>
        /// Unlike the rest of this class, this operation uses dedicated request and response
        /// message types instead of the generic wrappers.
        /// </summary>
        public GetDictionaryTreeListResponse GetDictionaryTreeList(GetDictionaryTreeListRequest request)
        {
            return base.Channel.GetDictionaryTreeList(request);
        }

        #endregion



	}
}
