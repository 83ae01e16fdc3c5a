// Example of the KM service client library: starts the KM stand-in server (stubs/KMService) at the
// addresses of App.config, takes each client from ServiceProxyFactory, stores a few documents,
// pages through them with DocumentPageManager and checks one allowed and one refused permission.
using System;
using System.Collections.Generic;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;
using BRARORIA.KM.Service.ServiceProxy;
using KMService;

namespace KMServiceExample
{
    static class Program
    {
        static void Main()
        {
            // The host is built on this store, so the rows added to it directly below are part of
            // the data the services read.
            var store = new KMStore();
            using (var host = new KMServiceHost(store))
            {
                // Opened before the first proxy call; the using block disposes the host even if a
                // call throws.
                host.Open();
                Guid user = Guid.NewGuid(), position = Guid.NewGuid();
                // The user holds the position that the permission grant below is made to.
                store.Rows<UserPositionInfo>().Add(new UserPositionInfo { UserID = user, PositionID = position, PositionName = "Editor", DeptFullName = "Head office/Editing" });

                var manager = ServiceProxyFactory.GetService<IKMManagerService>();
                // Each save returns the new id in Body; the folder is created inside the new
                // cabinet.
                Guid cabinet = manager.SaveCabinetInfo(new Request<CabinetInfo> { Body = new CabinetInfo { Name = "Manuals", IsValid = true, AddUser = user } }).Body;
                Guid folder = manager.SaveFolderInfo(new Request<FolderInfo> { Body = new FolderInfo { CabinetID = cabinet, Name = "Tools", IsValid = true } }).Body;
                // Body[0] takes the first folder listed, so the list must not be empty.
                Console.WriteLine("Cabinets: {0}; folders: {1}", manager.GetCabinetList(new Request<GetCabinetListCriteria> { Body = new GetCabinetListCriteria() }).RowCount,
                    manager.GetFolderList(new Request<GetFolderListCriteria> { Body = new GetFolderListCriteria() }).Body[0].Name);

                var documents = ServiceProxyFactory.GetService<IDocumentService>();
                var ids = new List<Guid>();
                foreach (string title in new[] { "Lathe manual", "Drill manual", "Saw manual", "Press manual", "Grinder manual" })
                {
                    // The content uses the title's first word in lower case: "Drill manual" gives
                    // "How to use the drill".
                    var document = new DocumentInfo { Title = title, Content = "How to use the " + title.Split(' ')[0].ToLower(), FolderID = folder, CreateByID = user, IsValid = true };
                    // ids keep the save order, so ids[0] is the lathe manual.
                    ids.Add(documents.SaveDodumentInfo(new SaveDodumentInfoRequest { Body = document }).Body.ID);
                }
                // With a page size of 2, the five documents fill three pages: 2, 2 and 1.
                var criteria = new GetDocumentListCriteria { PageIndex = 1, PageSize = 2 };
                Console.WriteLine("Documents stored: {0}, pages of {1}", documents.GetDocumentList(new GetDocumentListRequest { Body = criteria }).Body.TotalCount, criteria.PageSize);

                // Paging starts from the first saved document, using the same criteria as the list
                // call.
                var pages = new DocumentPageManager(ids[0], user, criteria);
                DocumentInfo shown = pages.CurrentDocumentInfo;
                Console.WriteLine("Current: {0}", shown.Title);
                // Walks forward until NextDocument returns null; ?. and ?? cover a document with
                // no neighbour on one side.
                while ((shown = pages.NextDocument()) != null)
                {
                    Console.WriteLine("Next:    {0} (previous {1}, next {2})", shown.Title, shown.PrePage?.Title, shown.NextPage?.Title ?? "none");
                }
                // Then walks back from wherever the forward walk stopped until PreDocument returns
                // null.
                while ((shown = pages.PreDocument()) != null)
                {
                    Console.WriteLine("Back:    {0}", shown.Title);
                }

                var permissions = ServiceProxyFactory.GetService<IPermissionService>();
                // One grant to the position: viewing is allowed, and downloading attachments is
                // refused because IsReject is true.
                var grant = new OwnershipResourceInfo
                {
                    OwnershipID = position, OwnershipType = OwnerType.Position, ResourceType = ResourceType.Document,
                    Permissions = new List<OwnershipResourceInfo.OwnershipResourcePermissionInfo>
                    {
                        new OwnershipResourceInfo.OwnershipResourcePermissionInfo { PermissionName = PermissionConstants.Doc_View, IsReject = false },
                        new OwnershipResourceInfo.OwnershipResourcePermissionInfo { PermissionName = PermissionConstants.Attachment_DownLoad, IsReject = true }
                    }
                };
                // The grant is saved for the first document, with the user as the one saving it.
                permissions.SaveOwnershipResourceInfo(new SaveOwnershipResourceInfoRequest { Body = new SaveOwnershipResourceInfoRequest.SaveOwnershipResourceInfoBody
                    { ResourceID = ids[0], SaveByID = user, OwnershipResources = new List<OwnershipResourceInfo> { grant } } });
                foreach (string permission in new[] { PermissionConstants.Doc_View, PermissionConstants.Attachment_DownLoad })
                {
                    // The same user and document are asked about each permission; the title is
                    // read again on each pass.
                    var asked = new HasPermissionRequest { Body = new HasPermissionRequest.HasPermissionBody { UserID = user, ResourceID = ids[0], Permission = permission } };
                    Console.WriteLine("Editor may {0} \"{1}\": {2}", permission, documents.GetDocumentInfo(new GetDocumentInfoRequest { Body = new GetDocumentInfoCriteria { ID = ids[0] } }).Body.Title,
                        permissions.HasPermission(asked).Body.Result);
                }

                // Result[0] requires at least one hit for "drill".
                var search = ServiceProxyFactory.GetService<IHomePageService>().FullTextSearch(new FullTextSearchRequest { Body = new FullTextSearchCriteria { Key = "drill" } });
                Console.WriteLine("Search \"drill\": {0} found, {1}", search.Body.TotalCount, search.Body.Result[0].Title);

                var scores = ServiceProxyFactory.GetService<IUserScoreService>();
                // Two entries for the user: 30 gained, then 12 consumed.
                scores.SaveUserScoreInfo(new Request<UserScoreInfo> { Body = new UserScoreInfo { UserID = user, UserName = "Editor", Score = 30, ScoreType = ScoreType.Gain, IsValid = true } });
                scores.SaveUserScoreInfo(new Request<UserScoreInfo> { Body = new UserScoreInfo { UserID = user, UserName = "Editor", Score = 12, ScoreType = ScoreType.Consume, IsValid = true } });
                // Takes the first total row returned for the user.
                var total = scores.GetUserScoreTotal(new Request<GetUserScoreTotalListCriteria> { Body = new GetUserScoreTotalListCriteria { UserID = user } }).Body.Result[0];
                Console.WriteLine("Score of {0}: +{1} -{2}", total.UserName, total.PositiveScore, total.NegativeScore);
                // Closed explicitly before the using block disposes it.
                host.Close();
            }
        }
    }
}
