/*
 * Reads and writes AllState as XML through one XmlSerializer that is created on first use and
 * shared by both methods. Reading prohibits DTDs and sets no XML resolver, and Write returns 0
 * every time.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;

    class Serializer
    {
        private static XmlSerializer xmlser = null;

		public static AllState Read(StreamReader sr)
		{
			if (xmlser == null)
				xmlser = new XmlSerializer(typeof(AllState));

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(sr, settings)) {
				return (AllState)xmlser.Deserialize(reader);
			}
		}

        public static int Write(StreamWriter sw, AllState allState)
        {
			if (xmlser == null)
				xmlser = new XmlSerializer(typeof(AllState));
			
			xmlser.Serialize(sw, allState);
            return 0;
        }
    }
