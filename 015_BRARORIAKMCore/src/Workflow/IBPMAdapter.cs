/*
 * Defines the workflow engine contract: listing the definitions a user can start, starting an
 * instance, approving a work item, and paging through a user's started instances and pending or
 * finished work items.
 */
using System;
using System.Collections.Generic;

using BRARORIA.KM.Core.Common;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Workflow
{
    public interface IBPMAdapter
    {
        List<WorkflowDefinitionCategaryInfo> GetWorkflowDefinitionList(string userID);
        /// <summary>
        /// Returns the new instance's Guid, while every ID argument is passed as a string.
        /// </summary>
        Guid Start(string workflowDefinitionID, string startWorkTaskID, string workflowInstanceCaption, string startByID, bool isDraft, Priority priority, Dictionary<string, object> extendProperties);
        string Approve(string operatorInstanceID, string approveByID, bool isAggree, string remark, Dictionary<string, object> extendProperties);
        TotalList<WorkflowInstanceInfo> GetStartedWorkflowInstanceList(string userID, int pageIndex, int pageSize);
        TotalList<WorkItemInstanceInfo> GetApprovingWorkItemList(string userID, int pageIndex, int pageSize);
        TotalList<WorkItemInstanceInfo> GetApprovedWorkItemList(string userID, int pageIndex, int pageSize);
    }
}
