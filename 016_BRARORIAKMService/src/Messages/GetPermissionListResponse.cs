/*
 * Response contract for a permission list, made of ResponseBase plus a Body whose nested class
 * holds a list of PermissionInfo. Unlike the paged list responses, this body carries no total
 * count, so Result.Count is the only size a caller gets.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Permission;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetPermissionListResponse : ResponseBase
    {
        #region 属性

        private GetPermissionListBody _Body;

        [DataMember]
        public GetPermissionListBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion

        #region 子类

        [DataContract]
        public class GetPermissionListBody
        {
            private List<PermissionInfo> _Result;

            [DataMember]
            public List<PermissionInfo> Result
            {
                get { return _Result; }
                set { _Result = value; }
            }
        }
        #endregion
    }
}
