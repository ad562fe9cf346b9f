// Stand-in for a MongoDB server (no registry here serves one): a small server on 127.0.0.1 that
// speaks the part of the wire protocol MongoDB.Driver uses for the back end's Mongo handlers - the
// handshake (OP_QUERY isMaster, answered with OP_REPLY), then OP_MSG hello, find, insert and update -
// and keeps documents in memory per database and collection. Filters are flat equalities; numbers
// compare by value. Any other command is answered ok. Usage: MongoServer [port], default 27017.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

static class Program
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    static readonly Dictionary<string, List<BsonDocument>> Collections = new Dictionary<string, List<BsonDocument>>();
    static int _connections;

    static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 27017);
        listener.Start();
        Console.WriteLine("Mongo stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var id = Interlocked.Increment(ref _connections);
            Task.Run(() => Serve(client, id));
        }
    }

    static void Serve(TcpClient client, int connectionId)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    int length = reader.ReadInt32(), requestId = reader.ReadInt32();
                    reader.ReadInt32();
                    int opCode = reader.ReadInt32();
                    var body = new MemoryStream(reader.ReadBytes(length - 16));
                    var bodyReader = new BinaryReader(body);
                    if (opCode == OpQuery)
                    {
                        bodyReader.ReadInt32();
                        var database = ReadCString(bodyReader).Split('.')[0];
                        bodyReader.ReadInt64();
                        var reply = Run(database, ReadDocument(body), new Dictionary<string, List<BsonDocument>>(), connectionId);
                        Send(stream, requestId, OpReply, w =>
                        {
                            w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(reply.ToBson());
                        });
                    }
                    else if (opCode == OpMsg)
                    {
                        var flags = bodyReader.ReadUInt32();
                        var end = body.Length - ((flags & 1) != 0 ? 4 : 0);
                        BsonDocument command = null;
                        var sequences = new Dictionary<string, List<BsonDocument>>();
                        while (body.Position < end)
                        {
                            if (bodyReader.ReadByte() == 0)
                            {
                                command = ReadDocument(body);
                                continue;
                            }
                            var sectionEnd = body.Position + bodyReader.ReadInt32();
                            var documents = sequences[ReadCString(bodyReader)] = new List<BsonDocument>();
                            while (body.Position < sectionEnd)
                            {
                                documents.Add(ReadDocument(body));
                            }
                        }
                        var reply = Run(command["$db"].AsString, command, sequences, connectionId);
                        if ((flags & 2) == 0)
                        {
                            Send(stream, requestId, OpMsg, w => { w.Write(0); w.Write((byte)0); w.Write(reply.ToBson()); });
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
            }
            catch (IOException)
            {
            }
        }
    }

    static BsonDocument Run(string database, BsonDocument command, Dictionary<string, List<BsonDocument>> sequences, int connectionId)
    {
        var name = command.GetElement(0).Name;
        switch (name.ToLowerInvariant())
        {
            case "ismaster":
            case "hello":
                return new BsonDocument
                {
                    { "ismaster", true }, { "isWritablePrimary", true }, { "helloOk", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                    { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                    { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "connectionId", connectionId }, { "ok", 1 }
                };
            case "find":
                return Find(database, command);
            case "insert":
                return Insert(database, command, Documents(command, sequences, "documents"));
            case "update":
                return Update(database, command, Documents(command, sequences, "updates"));
            default:
                return new BsonDocument("ok", 1);
        }
    }

    static BsonDocument Find(string database, BsonDocument command)
    {
        var ns = database + "." + command[0].AsString;
        var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
        var limit = command.GetValue("limit", 0).ToInt32();
        BsonArray batch;
        lock (Collections)
        {
            // Sort, skip and projection in the command are ignored, and every match goes back in
            // the first batch with cursor id 0. MongoDB applies them and can leave a cursor open
            // for later batches.
            var found = Collection(ns).Where(d => Matches(d, filter));
            batch = new BsonArray((limit > 0 ? found.Take(limit) : found).Select(d => d.DeepClone()));
        }
        return new BsonDocument
        {
            { "cursor", new BsonDocument { { "firstBatch", batch }, { "id", 0L }, { "ns", ns } } }, { "ok", 1 }
        };
    }

    static BsonDocument Insert(string database, BsonDocument command, List<BsonDocument> documents)
    {
        lock (Collections)
        {
            var collection = Collection(database + "." + command[0].AsString);
            foreach (var document in documents)
            {
                if (!document.Contains("_id"))
                {
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                }
                // A document whose _id is already in the collection is added a second time in this
                // stub. MongoDB rejects it with a duplicate key error.
                collection.Add(document);
            }
        }
        return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
    }

    /// <summary>
    /// Replaces the first match of each update's filter with its document, or inserts it on upsert.
    /// </summary>
    static BsonDocument Update(string database, BsonDocument command, List<BsonDocument> updates)
    {
        int matched = 0;
        var upserted = new BsonArray();
        lock (Collections)
        {
            var collection = Collection(database + "." + command[0].AsString);
            for (int i = 0; i < updates.Count; i++)
            {
                var filter = updates[i]["q"].AsBsonDocument;
                // The u document is stored whole even when it is made of operators such as $set,
                // and a multi flag is ignored. MongoDB applies the operators and, with multi,
                // changes every match.
                var replacement = updates[i]["u"].AsBsonDocument;
                var index = collection.FindIndex(d => Matches(d, filter));
                if (index >= 0)
                {
                    replacement.Set("_id", collection[index]["_id"]);
                    collection[index] = replacement;
                    matched++;
                }
                else if (updates[i].GetValue("upsert", false).ToBoolean())
                {
                    if (!replacement.Contains("_id"))
                    {
                        replacement.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    }
                    collection.Add(replacement);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", replacement["_id"] } });
                }
            }
        }
        // nModified counts every matched document, even one replaced by an identical copy. MongoDB
        // counts only the documents that actually changed.
        var reply = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", matched } };
        if (upserted.Count > 0)
        {
            reply.Add("upserted", upserted);
        }
        return reply.Add("ok", 1);
    }

    static List<BsonDocument> Documents(BsonDocument command, Dictionary<string, List<BsonDocument>> sequences, string name)
    {
        return sequences.ContainsKey(name) ? sequences[name] : command[name].AsBsonArray.Select(v => v.AsBsonDocument).ToList();
    }

    static List<BsonDocument> Collection(string ns)
    {
        List<BsonDocument> collection;
        if (!Collections.TryGetValue(ns, out collection))
        {
            Collections[ns] = collection = new List<BsonDocument>();
        }
        return collection;
    }

    static bool Matches(BsonDocument document, BsonDocument filter)
    {
        return filter.All(condition =>
        {
            BsonValue value;
            if (!document.TryGetValue(condition.Name, out value))
            {
                return false;
            }
            return value.IsNumeric && condition.Value.IsNumeric
                ? value.ToDecimal() == condition.Value.ToDecimal()
                : value.Equals(condition.Value);
        });
    }

    static BsonDocument ReadDocument(Stream stream)
    {
        using (var reader = new BsonBinaryReader(stream))
        {
            return BsonSerializer.Deserialize<BsonDocument>(reader);
        }
    }

    static string ReadCString(BinaryReader reader)
    {
        var bytes = new List<byte>();
        for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
        {
            bytes.Add(b);
        }
        return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
    }

    static void Send(Stream stream, int responseTo, int opCode, Action<BinaryWriter> writeBody)
    {
        var body = new MemoryStream();
        writeBody(new BinaryWriter(body));
        var writer = new BinaryWriter(stream);
        writer.Write((int)body.Length + 16);
        writer.Write(0);
        writer.Write(responseTo);
        writer.Write(opCode);
        writer.Write(body.ToArray());
        writer.Flush();
    }
}
