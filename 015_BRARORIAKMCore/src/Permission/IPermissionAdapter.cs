/*
 * Defines the contract the core uses to reach an organization and permission source: it lists
 * organizations, positions, position users, jobs, roles and users with name, parent, validity and
 * descendant filters, checks a user name and password, loads single records by ID, and tests
 * whether a user belongs to an organization, job, role or position.
 */
using System;
using System.Collections.Generic;

namespace BRARORIA.KM.Core.Permission
{
    public interface IPermissionAdapter
    {
        ICollection<OrganizationInfo> GetOrganizationList(string name, Guid? parentID, bool? isValid, bool? IncludeDescendants);
        ICollection<OrganizationPositionInfo> GetOrganizationPositionList(string name, Guid? parentID, bool? IncludeDescendants);
        ICollection<OrganizationPositionUserInfo> GetOrganizationPositionUserList(string userInfo, Guid? parentID, bool? IncludeDescendants);

        UserInfo CheckUser(string userName, string password);

        UserInfo GetUserInfo(Guid id);
        List<UserPositionInfo> GetUserPositionList(Guid userID);
        OrganizationInfo GetOrganizationInfo(Guid id);
        JobInfo GetJobInfo(Guid id);
        /// <summary>
        /// These list methods take a page index and page size, but the contract does not fix how
        /// pages are numbered.
        /// </summary>
        ICollection<JobInfo> GetJobList(string name, bool? isValid, int pageIndex, int pageSize);
        ICollection<RoleInfo> GetRoleList(string name, bool? isValid, int pageIndex, int pageSize);
        ICollection<UserInfo> GetUserList(string name, bool? isValid, int pageIndex, int pageSize);
        bool IsInOrganization(Guid uerID, Guid organizationID);
        bool IsJob(Guid uerID, Guid jobID);
        bool IsRole(Guid uerID, Guid roleID);
        bool IsPosition(Guid uerID, Guid positionID);
    }
}
