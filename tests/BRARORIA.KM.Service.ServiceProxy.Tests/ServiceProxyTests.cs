/*
 * Runs the client library against a KMServiceHost backed by a KMStore, which is opened once before
 * all tests and closed after them. ServiceProxyFactory hands out one client per contract. Each
 * test creates its own records with new Guids, so the tests share the store but never read each
 * other's data. Helpers save a document, build ownership entries that carry one view permission,
 * and grant such an entry on a new resource before asking HasPermission. Some tests write rows
 * into the store directly through Rows<T> and then read them through the services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;
using KMService;
using NUnit.Framework;
using Grant = BRARORIA.KM.Service.DataTransferObjects.OwnershipResourceInfo.OwnershipResourcePermissionInfo;

namespace BRARORIA.KM.Service.ServiceProxy.Tests
{
    /// <summary>The client library against the KM stand-in server, started at the addresses of App.config.</summary>
    [TestFixture]
    public class ServiceProxyTests
    {
        /// <summary>
        /// Shared by all tests; Allowed and the position test add rows to it directly.
        /// </summary>
        KMStore store;
        KMServiceHost host;

        [OneTimeSetUp]
        public void StartServer()
        {
            store = new KMStore();
            // The host is given the store, so rows added to the store are visible to the services
            // it runs.
            host = new KMServiceHost(store);
            host.Open();
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            host.Close();
        }

        [Test]
        public void FactoryGivesAWorkingClientForEachContractOnly()
        {
            // Each contract's client reaches the host, and each call returns a non-null body.
            Assert.IsNotNull(ServiceProxyFactory.GetService<IDocumentService>().GetDocumentList(new GetDocumentListRequest { Body = new GetDocumentListCriteria() }).Body);
            Assert.IsNotNull(ServiceProxyFactory.GetService<IHomePageService>().GetNavigationTree(new NavigationTreeRequest { Body = new GetNavigationTreeCriteria() }).Body);
            Assert.IsNotNull(ServiceProxyFactory.GetService<IKMManagerService>().GetCabinetList(new Request<GetCabinetListCriteria> { Body = new GetCabinetListCriteria() }).Body);
            Assert.IsNotNull(ServiceProxyFactory.GetService<IPermissionService>().GetUserPositionList(new Request<Guid> { Body = Guid.NewGuid() }).Body);
            Assert.IsNotNull(ServiceProxyFactory.GetService<IUserScoreService>().GetPrizeList(new Request<GetPrizeListCriteria> { Body = new GetPrizeListCriteria() }).Body);
            // A type that is not a service contract makes the factory throw; Assert.Throws
            // requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => ServiceProxyFactory.GetService<IDisposable>());
        }

        [Test]
        public void PageManagerWalksDocumentsAcrossPageBorders()
        {
            var category = Guid.NewGuid();
            // Five documents are saved in order into one new category, so ids[2] is Page doc 3.
            var ids = Enumerable.Range(1, 5).Select(i => SaveDocument("Page doc " + i, category)).ToList();
            // The current document is chosen by id; the criteria give the category and the paging
            // that the manager walks.
            var pages = new DocumentPageManager(ids[2], Guid.NewGuid(), new GetDocumentListCriteria { CategaryID = category, PageIndex = 2, PageSize = 2 });

            DocumentInfo current = pages.CurrentDocumentInfo;
            Assert.AreEqual(new[] { "Page doc 3", "Page doc 2", "Page doc 4" }, new[] { current.Title, current.PrePage.Title, current.NextPage.Title });
            // Num of the next document is 4, matching its place among the five.
            Assert.AreEqual(4, current.NextPage.Num);
            // NextDocument moves the current position, so the following call goes one further.
            Assert.AreEqual("Page doc 4", pages.NextDocument().Title);
            DocumentInfo last = pages.NextDocument();
            Assert.AreEqual("Page doc 5", last.Title);
            Assert.IsNull(last.NextPage);
            // The last document has no NextPage, and walking past it returns null rather than
            // throwing.
            Assert.IsNull(pages.NextDocument());
            // Four PreDocument calls walk back from doc 5 to doc 1 across the page borders; a
            // fifth call returns null.
            Assert.AreEqual(new[] { "Page doc 4", "Page doc 3", "Page doc 2", "Page doc 1" }, Enumerable.Range(0, 4).Select(i => pages.PreDocument().Title).ToArray());
            Assert.IsNull(pages.PreDocument());

            // With null criteria there is no list to walk, so there is no next or previous page,
            // but the current document is still read by its id.
            var unpaged = new DocumentPageManager(ids[0], Guid.NewGuid(), null);
            Assert.IsNull(unpaged.NextDocument());
            Assert.IsNull(unpaged.PrePageInfo);
            Assert.AreEqual("Page doc 1", unpaged.CurrentDocumentInfo.Title);
        }

        [Test]
        public void HasPermissionLetsTheOwnerThenTheFirstDecidingEntryDecide()
        {
            var owner = Entry(OwnerType.User, Reject(true, null));
            owner.IsOwner = true;
            // Allowed even though IsReject is true, so ownership is decided before any permission
            // flag.
            Assert.IsTrue(Allowed(owner, (e, p) => e.OwnershipID = p.UserID), "owner");
            // IsReject true on an entry aimed at the user's id denies.
            Assert.IsFalse(Allowed(Entry(OwnerType.User, Reject(true, false)), (e, p) => e.OwnershipID = p.UserID), "user, rejected");
            // IsReject false allows even though IsRejectForInherit is true, so IsReject is read
            // first whenever it has a value.
            Assert.IsTrue(Allowed(Entry(OwnerType.Position, Reject(false, true)), (e, p) => e.OwnershipID = p.PositionID), "position, IsReject first");
            // When IsReject is null, IsRejectForInherit true denies.
            Assert.IsFalse(Allowed(Entry(OwnerType.Post, Reject(null, true)), (e, p) => e.OwnershipID = p.PostID), "post, rejected for inherit");
            // An Organization entry matches by its name being part of the user's department full
            // name, Sales inside Head office/Sales/East; IsRejectForInherit false then allows.
            Assert.IsTrue(Allowed(Entry(OwnerType.Organization, Reject(null, false)), (e, p) => e.OwnershipName = "Sales"), "organisation in the department's full name");
            // With both flags null, no entry decides and the answer is no.
            Assert.IsFalse(Allowed(Entry(OwnerType.Position, Reject(null, null)), (e, p) => e.OwnershipID = p.PositionID), "no flag decides");
            // The entry keeps its own new OwnershipID, so it does not apply to this user and the
            // answer is no, although IsReject is false.
            Assert.IsFalse(Allowed(Entry(OwnerType.User, Reject(false, null)), (e, p) => { }), "entry of someone else");
        }

        [Test]
        public void DocumentCallsStoreReadAndSearch()
        {
            var documents = ServiceProxyFactory.GetService<IDocumentService>();
            Guid id = SaveDocument("Quarterly zircon report", Guid.NewGuid());
            DocumentInfo read = documents.GetDocumentInfo(new GetDocumentInfoRequest { Body = new GetDocumentInfoCriteria { ID = id } }).Body;
            // A saved document reads back with its title and a starting version of 1.0.
            Assert.AreEqual(new[] { "Quarterly zircon report", "1.0" }, new[] { read.Title, read.LatestlyVersion });

            // Only this test's title contains the key, so exactly one hit is expected even though
            // other tests save documents into the same store.
            var found = ServiceProxyFactory.GetService<IHomePageService>().FullTextSearch(new FullTextSearchRequest { Body = new FullTextSearchCriteria { Key = "zircon" } }).Body;
            Assert.AreEqual(1, found.TotalCount);
            // Hit IDs come back as strings, so the Guid is compared in its ToString form.
            Assert.AreEqual(id.ToString(), found.Result.Single().ID);
        }

        [Test]
        public void ManagerCallsSaveAndReadCabinetAndFolder()
        {
            var manager = ServiceProxyFactory.GetService<IKMManagerService>();
            Guid cabinet = manager.SaveCabinetInfo(new Request<CabinetInfo> { Body = new CabinetInfo { Name = "Contracts", IsValid = true } }).Body;
            // Each save returns the new record's Guid, and the folder is tied to the cabinet
            // through CabinetID.
            Guid folder = manager.SaveFolderInfo(new Request<FolderInfo> { Body = new FolderInfo { CabinetID = cabinet, Name = "2024" } }).Body;
            Assert.AreEqual("Contracts", manager.GetCabinetInfo(new Request<GetCabinetInfoCriteria> { Body = new GetCabinetInfoCriteria { ID = cabinet } }).Body.Name);
            FolderInfo read = manager.GetFolderInfo(new Request<GetFolderInfoCriteria> { Body = new GetFolderInfoCriteria { ID = folder } }).Body;
            Assert.AreEqual(cabinet, read.CabinetID);
            Assert.AreEqual("2024", read.Name);
        }

        [Test]
        public void ScoreCallsTotalScoresAndChangeAnExchangeState()
        {
            var scores = ServiceProxyFactory.GetService<IUserScoreService>();
            Guid user = Guid.NewGuid();
            foreach (var score in new[] { 40, 15 })
            {
                // A score above 20 is saved as Gain and any other as Consume, so 40 is a gain and
                // 15 a consumption.
                scores.SaveUserScoreInfo(new Request<UserScoreInfo> { Body = new UserScoreInfo { UserID = user, Score = score, ScoreType = score > 20 ? ScoreType.Gain : ScoreType.Consume, IsValid = true } });
            }
            UserScoreTotalInfo total = scores.GetUserScoreTotal(new Request<GetUserScoreTotalListCriteria> { Body = new GetUserScoreTotalListCriteria { UserID = user } }).Body.Result.Single();
            // The total splits the user's scores by type: PositiveScore is 40 from the gain and
            // NegativeScore is 15 from the consumption, both given as positive numbers.
            Assert.AreEqual(new[] { 40, 15 }, new[] { total.PositiveScore, total.NegativeScore });

            Guid exchange = scores.SavePrizeExchangeInfo(new Request<PrizeExchangeInfo> { Body = new PrizeExchangeInfo { UserID = user, Number = 1 } }).Body;
            // The state call returns true in its body, and the listed exchange then carries the
            // new state.
            Assert.IsTrue(scores.SetPrizeExchangeState(new Request<SetPrizeExchangeStateInfo> { Body = new SetPrizeExchangeStateInfo { ID = exchange, State = PrizeExchangeState.Approved } }).Body);
            var listed = scores.GetPrizeExchangeList(new Request<GetPrizeExchangeListCriteria> { Body = new GetPrizeExchangeListCriteria { UserID = user } }).Body.Single();
            Assert.AreEqual(PrizeExchangeState.Approved, listed.State);
        }

        [Test]
        public void PermissionCallsListTheUsersPositions()
        {
            var position = new UserPositionInfo { UserID = Guid.NewGuid(), PositionID = Guid.NewGuid(), PositionName = "Clerk" };
            // The position is written straight into the store, and the service call must return it
            // by user id.
            store.Rows<UserPositionInfo>().Add(position);
            var listed = ServiceProxyFactory.GetService<IPermissionService>().GetUserPositionList(new Request<Guid> { Body = position.UserID }).Body.Single();
            Assert.AreEqual(position.PositionID, listed.PositionID);
        }

        Guid SaveDocument(string title, Guid category)
        {
            var document = new DocumentInfo { Title = title, Content = title + " text", CategaryID = category, IsValid = true };
            // Returns the ID from the response body, which the tests use to read and page
            // documents.
            return ServiceProxyFactory.GetService<IDocumentService>().SaveDodumentInfo(new SaveDodumentInfoRequest { Body = document }).Body.ID;
        }

        static OwnershipResourceInfo Entry(OwnerType type, Grant permission)
        {
            // Each entry gets a new OwnershipID, so it matches no one until the aim callback in
            // Allowed points it at a user, position, post or name.
            return new OwnershipResourceInfo { OwnershipID = Guid.NewGuid(), OwnershipType = type, Permissions = new List<Grant> { permission } };
        }

        static Grant Reject(bool? reject, bool? rejectForInherit)
        {
            // Every grant is for document viewing, the permission that Allowed asks about.
            return new Grant { PermissionName = PermissionConstants.Doc_View, IsReject = reject, IsRejectForInherit = rejectForInherit };
        }

        /// <summary>Grants the entry, aimed at a new user's position by aim, on a new resource, and asks HasPermission.</summary>
        bool Allowed(OwnershipResourceInfo entry, Action<OwnershipResourceInfo, UserPositionInfo> aim)
        {
            // A new position on each call keeps the cases apart: its new ids match only the entry
            // aimed at them.
            var position = new UserPositionInfo { UserID = Guid.NewGuid(), PositionID = Guid.NewGuid(), PostID = Guid.NewGuid(), DeptFullName = "Head office/Sales/East" };
            store.Rows<UserPositionInfo>().Add(position);
            // Aiming happens before saving, so the stored entry already carries the matching id or
            // name.
            aim(entry, position);
            var permissions = ServiceProxyFactory.GetService<IPermissionService>();
            Guid resource = Guid.NewGuid();
            permissions.SaveOwnershipResourceInfo(new SaveOwnershipResourceInfoRequest { Body = new SaveOwnershipResourceInfoRequest.SaveOwnershipResourceInfoBody
                { ResourceID = resource, OwnershipResources = new List<OwnershipResourceInfo> { entry } } });
            var asked = new HasPermissionRequest.HasPermissionBody { UserID = position.UserID, ResourceID = resource, Permission = PermissionConstants.Doc_View };
            return permissions.HasPermission(new HasPermissionRequest { Body = asked }).Body.Result;
        }
    }
}
