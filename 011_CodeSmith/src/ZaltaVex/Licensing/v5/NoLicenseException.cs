/*
 * Builds the exception raised when no valid license is found. The constructor turns the license
 * context into a multi-part report for the message, copies the context's validation records, and
 * lets the context fill in the checked licenses. Serialization stores only the validation records,
 * under the key "records". A deserialized instance therefore keeps its records, but its
 * CheckedLicenses is null.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    internal sealed class NoLicenseException : LicenseException, ISerializable
    {
        private readonly SecureLicenseCollection _checkedLicenses;
        private readonly ValidationRecordCollection _validationRecords = new ValidationRecordCollection( );

        #region Initialization

        /// <summary>
        /// MakeReportString runs inside the base constructor call, before any field in this body is
        /// set.
        /// </summary>
        internal NoLicenseException( SecureLicenseContext context )
            : base( context.LicensedType, context.Instance, MakeReportString( context ) )
        {
            // The records are copied into this exception's own collection.
            _validationRecords.AddRange( context.ValidationRecords );
            // The collection must exist before the next line hands this exception to the context.
            _checkedLicenses = new SecureLicenseCollection( );
            context.PopulateCheckedLicenses( this );
        }

        /// <summary>
        /// This path never assigns _checkedLicenses, so it stays null.
        /// </summary>
        private NoLicenseException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // If info is null, the field keeps its initializer's empty collection. A stored value
            // of another type becomes null through the `as` cast.
            if ( info != null )
                _validationRecords = info.GetValue( "records", typeof ( ValidationRecordCollection ) ) as ValidationRecordCollection;
        }

        #endregion Initialization

        public ValidationRecordCollection ValidationRecords
        {
            get { return _validationRecords; }
        }

        public SecureLicenseCollection CheckedLicenses
        {
            get { return _checkedLicenses; }
        }

        public string GetSummaryErrorMessage()
        {
            // Uses the same summary resource as the summary section of the message.
            return _validationRecords.GetSummaryErrorMessage( SR.GetString( "E_NoLicensesFoundSummary" ) );
        }        

        /// <summary>
        /// The message is laid out as heading, optional contact list, summary title, summary,
        /// reason title, then the full record text. Each section is separated by two newlines.
        /// </summary>
        private static string MakeReportString( SecureLicenseContext context )
        {
            SupportDetails info = context.SupportInfo;

            StringBuilder sb = new StringBuilder( );

            if ( info.Website != null )
                sb.Append( SR.GetString( "M_NoLicenseWebsite", info.Website ) );

            if ( info.Email != null )
            {
                // The separator is only written when an earlier contact part exists. For example,
                // with Website and Phone set and Email null, the list reads " (website, phone)".
                if ( sb.Length > 0 )
                    sb.Append( ", " );
                sb.Append( SR.GetString( "M_NoLicenseEmail", info.Email ) );
            }

            if ( info.Phone != null )
            {
                if ( sb.Length > 0 )
                    sb.Append( ", " );
                sb.Append( SR.GetString( "M_NoLicensePhone", info.Phone ) );
            }

            // The parentheses appear only when at least one contact part was added.
            if ( sb.Length > 0 )
            {
                sb.Insert( 0, " (" );
                sb.Append( ')' );
            }

            // The product and company heading is inserted at position 0, so it comes before the
            // contact list.
            sb.Insert( 0, SR.GetString( "E_NoLicense", info.Product, info.Company ) );
            sb.Append( Environment.NewLine );
            sb.Append( Environment.NewLine );

            sb.Append( SR.GetString( "M_NoLicenseSummary" ) );
            sb.Append( Environment.NewLine );
            sb.Append( Environment.NewLine );

            sb.Append( context.ValidationRecords.GetSummaryErrorMessage( SR.GetString( "E_NoLicensesFoundSummary" ) ) );
            sb.Append( Environment.NewLine );
            sb.Append( Environment.NewLine );
            sb.Append( SR.GetString( "M_NoLicenseReason" ) );
            sb.Append( Environment.NewLine );
            sb.Append( Environment.NewLine );
            sb.Append( context.ValidationRecords.ToString( ) );

            // The diagnostic report is appended only in developer mode.
            if ( context.RequestInfo.DeveloperMode )
            {
                sb.Append( Toolbox.MakeDiagnosticReportString( null, null, context ) );
            }

            return sb.ToString( );
        }

        #region ISerializable Members

        [System.Security.SecurityCritical]
        [System.Security.Permissions.SecurityPermission( System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter )]
        void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );

            // The key matches the one read by the deserialization constructor.
            if ( info != null )
                info.AddValue( "records", _validationRecords );
        }

        #endregion
    }
}
