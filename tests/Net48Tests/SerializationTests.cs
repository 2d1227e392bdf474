using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using BraviDor.Serialization;
using BraviDor.Serialization.Xml;
using Xunit;

namespace Net48Tests
{
    [Serializable]
    public class Payload
    {
        public string Text;
        public int Number;
    }

    public class RecordingDeserializer<T> : DecryptedDeserializer<T>
    {
        public bool VerificationFailed;
        public RecordingDeserializer(string publicKey, string aesKey) : base(publicKey, aesKey) { }
        protected override void OnFailedVerificationOfSignedHash() => VerificationFailed = true;
    }

    public class Point : IXmlSerializable
    {
        public int X;
        public int Y;
        public string Label;
        public XmlSchema GetSchema() => null;
        public void ReadXml(XmlReader reader)
        {
            X = int.Parse(reader.GetAttribute("x"));
            Y = int.Parse(reader.GetAttribute("y"));
            Label = reader.GetAttribute("label");
            reader.Skip();
        }
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("x", X.ToString());
            writer.WriteAttributeString("y", Y.ToString());
            writer.WriteAttributeString("label", Label);
        }
    }

    public class SerializationTests
    {
        private static (string privateKey, string publicKey, string aesKey) MakeKeys()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            using (var aes = Aes.Create())
            {
                return (rsa.ToXmlString(true), rsa.ToXmlString(false), Convert.ToBase64String(aes.Key));
            }
        }

        [Fact]
        public void EncryptedObjectComesBackFromFileAndFromBytes()
        {
            var (privateKey, publicKey, aesKey) = MakeKeys();
            var payload = new Payload { Text = "hello", Number = 42 };
            var path = Path.GetTempFileName();
            EncryptedSerializer.CreateWithKeys(privateKey, aesKey).SerializeAndEcrypt(payload, path);
            var deserializer = DecryptedDeserializer<Payload>.CreateWithKeys(publicKey, aesKey);

            var fromFile = deserializer.DecryptAndDeserializeFromBase64File(path);
            File.WriteAllBytes(path, Convert.FromBase64String(File.ReadAllText(path)));
            var fromBytes = deserializer.DecryptAndDeserialize(path);

            Assert.Equal(("hello", 42), (fromFile.Text, fromFile.Number));
            Assert.Equal(("hello", 42), (fromBytes.Text, fromBytes.Number));
        }

        [Fact]
        public void WrongPublicKeyGivesDefaultAndReportsFailedVerification()
        {
            var (privateKey, _, aesKey) = MakeKeys();
            var (_, otherPublicKey, _) = MakeKeys();
            var path = Path.GetTempFileName();
            EncryptedSerializer.CreateWithKeys(privateKey, aesKey).SerializeAndEcrypt(new Payload { Text = "x" }, path);
            var deserializer = new RecordingDeserializer<Payload>(otherPublicKey, aesKey);

            Assert.Null(deserializer.DecryptAndDeserializeFromBase64File(path));
            Assert.True(deserializer.VerificationFailed);
        }

        [Fact]
        public void EmptyKeysThrow()
        {
            Assert.Throws<ArgumentNullException>(() => EncryptedSerializer.CreateWithKeys("", "a"));
            Assert.Throws<ArgumentNullException>(() => DecryptedDeserializer<Payload>.CreateWithKeys("a", null));
        }

        [Fact]
        public void XmlSerializableRoundTripsThroughXElement()
        {
            XElement element = new Point { X = 3, Y = 4, Label = "Zoë Müller" }.ToXElement<Point>();
            var back = element.FromXElement<Point>();
            Assert.Equal("3", element.Attribute("x").Value);
            Assert.Equal((3, 4, "Zoë Müller"), (back.X, back.Y, back.Label));
        }
    }
}
