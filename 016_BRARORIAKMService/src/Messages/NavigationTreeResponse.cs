/*
 * A response contract deriving from ResponseBase whose Body is a NavigationTreeBody holding an
 * IList of NavigationTreeNodeInfo under Results.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class NavigationTreeResponse : ResponseBase
    {
        NavigationTreeBody _body;

         [DataMember]
        public NavigationTreeBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }

     /// <summary>
     /// Declared at namespace level rather than nested, so other code refers to it directly as
     /// NavigationTreeBody.
     /// </summary>
     [DataContract]
     public class NavigationTreeBody
     {
         IList<NavigationTreeNodeInfo> _results;

         [DataMember]
         public IList<NavigationTreeNodeInfo> Results
         {
             get { return _results; }
             set { _results = value; }
         }
     }
}
