/*
 * A response contract deriving from ResponseBase whose Body is a nested type holding a single
 * bool, Result.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveFavoritesFolderInfoResponse : ResponseBase
    {
        RemoveFavoritesFolderInfoBody _body;

        [DataMember]
        public RemoveFavoritesFolderInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class RemoveFavoritesFolderInfoBody
        {
            /// <summary>
            /// A plain bool, so a Body built without setting it reports false.
            /// </summary>
            bool _result;

            [DataMember]
            public bool Result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
