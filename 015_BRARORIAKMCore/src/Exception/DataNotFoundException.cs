/*
 * An exception that adds no data of its own and carries only a message and an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Exception
{
   [Serializable]
   public class DataNotFoundException:System.Exception
    {
       public DataNotFoundException(string message) : base(message) { }

       public DataNotFoundException(string message, System.Exception innerException)
           : base(message, innerException)
       { }

       /// <summary>
       /// The runtime calls this when rebuilding the exception from serialized data, so it needs
       /// this exact signature.
       /// </summary>
       protected DataNotFoundException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
           : base(info, context)
       { }

       [System.Security.Permissions.SecurityPermission( System.Security.Permissions.SecurityAction.LinkDemand, 
         Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
       [System.Security.Permissions.SecurityPermission( System.Security.Permissions.SecurityAction.Demand, 
         Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
       public override void GetObjectData(SerializationInfo info, StreamingContext context)
       {
           // Only the base fields are written, because this type stores nothing more.
           base.GetObjectData(info, context);
       }
    }
}
