/*
 * Tests three helper areas: version strings of the form main.sub, MD5 hashing with keyed
 * encryption that decrypts back to the input, and the XML and JSON serializers for data transfer
 * objects. Each test builds its own inputs, so the tests share no state.
 */
using System;
using BRARORIA.KM.Core.Common;
using BRARORIA.KM.Service.DataTransferObjects;
using NUnit.Framework;

namespace BRARORIA.KM.Core.Tests
{
    [TestFixture]
    public class CommonTests
    {
        [Test]
        public void VersionManagerRaisesAndLowersBothParts()
        {
            var version = new DocumentVersionManager("1.9");
            // Each call changes the stored version and returns it, so the steps build on each
            // other: 1.9 goes to 1.10, then 2.10, then 2.9, then back to 1.9. The sub part is a
            // whole number, so 9 rises to 10, not to 2.0.
            Assert.AreEqual("1.10", version.IncrementalSubVersion());
            Assert.AreEqual("2.10", version.IncrementalMainVersion());
            Assert.AreEqual("2.9", version.DecrementalSubVersion());
            Assert.AreEqual("1.9", version.DecrementalMainVersion());
            // A null version starts at 1.0.
            Assert.AreEqual("1.0", new DocumentVersionManager(null).OriginalVersion);
            // A version that does not parse gives a main part of 0.
            Assert.AreEqual(0, new DocumentVersionManager("abc").MainVersion);
        }

        [Test]
        public void SecurityUtilityHashesAndRoundTrips()
        {
            Assert.AreEqual("900150983cd24fb0d6963f7d28e17f72", "abc".MakeMd5Hash());
            string encrypted = SecurityUtility.Encrypt("document text", "key");
            Assert.AreNotEqual("document text", encrypted);
            // Decrypting with the same key returns the original text.
            Assert.AreEqual("document text", SecurityUtility.Decrypt(encrypted, "key"));
        }

        [Test]
        public void SerializersRoundTripADataTransferObject()
        {
            var cabinet = new CabinetInfo { ID = Guid.NewGuid(), Name = "Cabinet", Desc = "first" };

            var fromXml = Serializer<CabinetInfo>.DeserializeFromXml(Serializer<CabinetInfo>.SerializeToXml(cabinet));
            var fromJson = Serializer<CabinetInfo>.JsonToDataContract(Serializer<CabinetInfo>.DataContractToJson(cabinet));
            var fromUtility = Utility.JsonToDataContract<CabinetInfo>(Utility.DataContractToJson(cabinet));

            // Three independent round trips must each keep ID, Name and Desc.
            foreach (var copy in new[] { fromXml, fromJson, fromUtility })
            {
                Assert.AreEqual(cabinet.ID, copy.ID);
                Assert.AreEqual("Cabinet", copy.Name);
                Assert.AreEqual("first", copy.Desc);
            }

            // Text beyond ASCII comes back as it was.
            var named = new CabinetInfo { ID = Guid.NewGuid(), Name = "文件柜", Desc = "Café" };
            Assert.AreEqual("文件柜", Serializer<CabinetInfo>.DeserializeFromXml(Serializer<CabinetInfo>.SerializeToXml(named)).Name);
            Assert.AreEqual("Café", Utility.JsonToDataContract<CabinetInfo>(Utility.DataContractToJson(named)).Desc);
        }
    }
}
