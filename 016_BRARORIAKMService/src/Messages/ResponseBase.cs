/*
 * Defines the response envelope. ResponseBase holds a ResponseHeader, Response<TBody> adds one
 * typed body, and ManyResponse<TBody> adds a list body plus a separately set row count.
 * ResponseHeader exposes public fields rather than properties.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class Response<TBody> : ResponseBase
    {
        private TBody _body;
        [DataMember]
        public TBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }

    [DataContract]
    public class ManyResponse<TBody> : ResponseBase
    {
        private List<TBody> _body;
        private int _rowCount;
        [DataMember]
        public List<TBody> Body
        {
            get { return _body; }
            set { _body = value; }
        }
        [DataMember]
        public int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }
    }

    [DataContract]
    public class ResponseBase
    {
        private ResponseHeader _header;
        [DataMember]
        public ResponseHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }
    }

    [DataContract]
    public class ResponseHeader
    {
        [DataMember]
        public string Message;
        [DataMember]
        public string CorrelationId;
        [DataMember]
        public string Version=Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor;
    }
}
