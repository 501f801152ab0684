/*
 * Stores all entities of one type as a serialized List<T> in a single XML file and reads them back
 * into a dictionary keyed by ID. Every read and every store deserializes the whole file, and Store
 * rewrites it completely.
 */
using System;
using Zalretec.KMM.MotorDB.Entities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public abstract class XmlRepository<T> : Repository<T> where T : Entity
    {
        public string XmlDirectory { get; set; }

        public string FileName
        {
            get
            {
                // The file is named after the concrete repository class, for example
                // XmlBootloadersRepository.xml, so each subclass gets its own file.
                return GetType().Name + ".xml";
            }
        }

        public XmlRepository(string directoryPath)
        {
            XmlDirectory = directoryPath;
        }

        public Dictionary<int, T> GetAll()
        {
            try
            {
                Dictionary<int, T> entities = new Dictionary<int, T>();
                if (File.Exists(Path.Combine(XmlDirectory, FileName)))
                {
                    List<T> list = new List<T>();

                    // The lock is on this instance, so it orders only calls made through the same
                    // repository object.
                    lock (this) // run in a critical section
                    {

                        var serialized = new XmlSerializer(typeof(List<T>));
                        using (Stream stream = new FileStream(Path.Combine(XmlDirectory, FileName), FileMode.Open))
                        {
                            list = (List<T>)serialized.Deserialize(stream);
                        }
                    }

                    // Add throws if two stored entities share an ID; the catch below rethrows that
                    // error with the file name in front.
                    list.ForEach((e) => entities.Add(e.ID, e));

                }
                return entities;
            }
            catch (Exception e)
            {
                throw new Exception(FileName + ": " + e.Message, e);
            }
        }

        public override T GetByID(int id)
        {
            // A missing ID throws KeyNotFoundException from the indexer, outside GetAll's
            // wrapping.
            return GetAll()[id];
        }

        public virtual void Store(T entity)
        {
            lock (this) // read and write in one critical section
            {
                // GetAll re-enters the same lock on this thread, so the read and the rewrite
                // happen in one critical section.
                Dictionary<int, T> dict = GetAll();
                if (dict.ContainsKey(entity.ID))
                {
                    dict.Remove(entity.ID);
                }

                dict.Add(entity.ID, entity);
                Directory.CreateDirectory(XmlDirectory);
                var serialized = new XmlSerializer(typeof(List<T>));
                // FileMode.Create truncates an existing file, so the list written here replaces
                // all previous content.
                using (var stream = new FileStream(Path.Combine(XmlDirectory, FileName), FileMode.Create))
                {
                    serialized.Serialize(stream, dict.Select(pair => pair.Value).ToList());
                }
            }
        }
    }
}
