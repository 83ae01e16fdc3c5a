/*
 * Carries a user name and a password as a data contract with two string members, each a get/set
 * property over a private field.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class CheckingUserInfo
    {
        #region Public Properties
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [DataMember]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion

        #region Attributes
        private string _userName;
        private string _password;
        #endregion  
    }
}
