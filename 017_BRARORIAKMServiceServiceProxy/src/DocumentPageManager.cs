/*
 * Tracks a reader's position in a paged, server-side document list so a viewer can step to the
 * next or previous document. A dictionary keyed by 1-based list position caches list entries,
 * filled one page at a time from the document service by InitDocumentCache. NextPageInfo and
 * PrePageInfo compute the neighbour's position and, on a cache miss, load its page by rewriting
 * the shared criteria's PageIndex. NextDocument and PreDocument move the position, and
 * GetDocumentInfo fetches full details and attaches both neighbour summaries, so a single fetch
 * can trigger further list calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.Messages;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Contracts;

namespace BRARORIA.KM.Service.ServiceProxy
{
	/// <summary>
    /// 文档序列维护
    /// </summary>
    [Serializable]
    public class DocumentPageManager
    {
        /// <summary>
        /// ID of the document currently shown; replaced by NextDocument and PreDocument and read by
        /// CurrentDocumentInfo.
        /// </summary>
        Guid currentID;
        /// <summary>
        /// Sent as ViewByID on every detail request.
        /// </summary>
        Guid currentUserID;
        /// <summary>
        /// 1-based position of the current document in the whole list, matching the cache keys. It
        /// stays 0 if the constructor cannot find the current ID among the loaded entries, and
        /// NextPageInfo then looks up position 1.
        /// </summary>
        int currentNum;
        /// <summary>
        /// Null when the manager is built without criteria, and every navigation member then
        /// returns null. Its PageIndex is overwritten whenever a neighbour's page has to be loaded.
        /// </summary>
        GetDocumentListCriteria criteria;

        /// <summary>
        /// Maps absolute list position to entry; with PageSize 10, the entries of page 2 sit at
        /// keys 11 to 20. Entries are only ever added, never removed.
        /// </summary>
        Dictionary<int, DocumentListInfo> documents = new Dictionary<int, DocumentListInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentPageManager"/> class.
        /// </summary>
        public DocumentPageManager()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentPageManager"/> class.
        /// </summary>
        /// <param name="curID">The cur ID.</param>
        /// <param name="curUserID">The cur user ID.</param>
        /// <param name="currentListCriteria">The current list criteria.</param>
        public DocumentPageManager(Guid curID, Guid curUserID, GetDocumentListCriteria currentListCriteria)
        {
            this.currentID = curID;
            this.currentUserID = curUserID;
            if (currentListCriteria != null)
            {
                this.criteria = currentListCriteria;
                // Only the page named by the criteria's current PageIndex is loaded, so the
                // current document is found only if it lies on that page.
                InitDocumentCache(criteria);

                foreach (KeyValuePair<int, DocumentListInfo> item in documents)
                {
                    if (item.Value.ID == curID)
                    {
                        currentNum = item.Key;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Initializes the document cache.
        /// </summary>
        /// <param name="c">The c.</param>
        private void InitDocumentCache(GetDocumentListCriteria c)
        {
            // The proxy is closed in finally even when the call throws; the exception still
            // propagates and the cache is left unchanged.
            IDocumentService proxy = ServiceProxyFactory.GetService<IDocumentService>();
            GetDocumentListResponse response;
            try
            {
                response = proxy.GetDocumentList(new GetDocumentListRequest { Body = c });
            }
            finally
            {
                PermissionServiceClient.CloseProxy((ICommunicationObject)proxy);
            }

            lock (this)
            {
                // First absolute position of the returned page, computed from the criteria field:
                // PageIndex 3 with PageSize 10 gives 21, so the results go to keys 21, 22 and so
                // on.
                int start = (criteria.PageIndex - 1) * criteria.PageSize + 1;

                foreach (DocumentListInfo info in response.Body.Result)
                {
                    // Existing keys are kept, so reloading a page never overwrites entries, but
                    // start still advances to keep later entries aligned.
                    if (!documents.ContainsKey(start))
                    {
                        documents.Add(start, info);
                    }

                    start++;
                }
            }
        }


        /// <summary>
        /// Gets the document info.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        private DocumentInfo GetDocumentInfo(Guid id)
        {
            DocumentServiceClient client = new DocumentServiceClient();
            GetDocumentInfoResponse response;
            try
            {
                response = client.GetDocumentInfo(new GetDocumentInfoRequest { Body = new GetDocumentInfoCriteria { ID = id, ViewByID = currentUserID } });
            }
            finally
            {
                PermissionServiceClient.CloseProxy(client);
            }
            if (response.Body != null)
            {
                // Reading these properties can call the list service for adjacent pages and
                // changes the criteria's PageIndex, so one detail fetch may cost up to three
                // service calls.
                response.Body.NextPage = NextPageInfo;
                response.Body.PrePage = PrePageInfo;
            }
            // Null when the service sends no body, and the neighbour fields are then not set.
            return response.Body;
        }

        /// <summary>
        /// Gets the current document info.
        /// </summary>
        public DocumentInfo CurrentDocumentInfo
        {
            get 
            {
                // Nothing is cached, so every read calls the service again.
                DocumentInfo info = GetDocumentInfo(currentID);
                return info;
            }
        }

        /// <summary>
        /// Nexts the document.
        /// </summary>
        /// <returns></returns>
        public DocumentInfo NextDocument()
        {
            if (criteria == null)
            { 
                return null;
            }

            // Read before currentNum changes, so it names the entry at currentNum + 1.
            DocmentPageInfo info = NextPageInfo;
            if (info != null)
            {
                // Position and ID move only when a next entry exists; at the end of the list both
                // stay unchanged and null is returned.
                currentNum = currentNum + 1;
                currentID = info.ID;
                // GetDocumentInfo now attaches the neighbours of the new position.
                return GetDocumentInfo(currentID);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Pres the document.
        /// </summary>
        /// <returns></returns>
        public DocumentInfo PreDocument()
        {
            if (criteria == null)
            { 
                return null;
            }

            DocmentPageInfo info = PrePageInfo;
            if (info != null)
            {
                // Mirrors NextDocument: nothing moves when there is no previous entry.
                currentNum = currentNum - 1;
                currentID = info.ID;
                return GetDocumentInfo(currentID);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the next page info.
        /// </summary>
        /// <value>The next page info.</value>
        public DocmentPageInfo NextPageInfo
        {
            get 
            {
                if (criteria == null)
                { 
                    return null; 
                }

                int nextKey = currentNum + 1;
                if (!documents.ContainsKey(nextKey)) //在缓存中查找下一篇文档
                {
                    // Page that holds nextKey. With PageSize 10, nextKey 11 gives ceil(1.1) = 2,
                    // nextKey 20 gives 2, and nextKey 21 gives 3.
                    int nextPageIndex = (int)Math.Ceiling((double)nextKey / (double)criteria.PageSize);
                    criteria.PageIndex = nextPageIndex;
                    InitDocumentCache(criteria);
                }

                // Still missing after the load means the list has no further entry.
                if (documents.ContainsKey(nextKey))
                {
                    DocmentPageInfo info = new DocmentPageInfo();
                    info.ID = documents[nextKey].ID;
                    info.Num = nextKey;
                    info.Title = documents[nextKey].Title;
                    return info;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the pre page info.
        /// </summary>
        /// <value>The pre page info.</value>
        public DocmentPageInfo PrePageInfo
        {
            get 
            {
                if (criteria == null)
                { 
                    return null; 
                }

                int preKey = currentNum -1;
                // Position 1 has no predecessor, so no service call is made.
                if (preKey < 1)
                {
                    return null;
                }
                if (!documents.ContainsKey(preKey))
                {
                    // With PageSize 10, preKey 10 gives page 1 and preKey 11 gives page 2.
                    int preNumPageIndex = (int)Math.Ceiling((double)preKey / (double)criteria.PageSize);
                    criteria.PageIndex = preNumPageIndex;
                    InitDocumentCache(criteria);
                }

                if (documents.ContainsKey(preKey))
                {
                    DocmentPageInfo info = new DocmentPageInfo();
                    info.ID = documents[preKey].ID;
                    info.Num = preKey;
                    info.Title = documents[preKey].Title;
                    return info;
                }
                else
                {
                    return null;
                }
            }
        }                
    }
}
