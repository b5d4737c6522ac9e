/*
 * Checks serialization in three ways: Packet fields keyed by number are written, saved to a
 * NetBuffer and loaded back; Message subclasses are turned into bytes by the game dispatcher and
 * routed to handlers by message id; and script variables read and write fields of packets and
 * messages. A type mismatch or an unknown id is expected to be logged through Scene.ErrorsDuring,
 * while Get on a missing field throws. ScriptTable is checked separately, reading text cells as
 * JSON or as plain strings.
 */
using System;
using System.Collections.Generic;
using hcore;
using UnityEngine;
using Xunit;

public class SerializerTests
{
	/// <summary>
	/// These delegates are typed keys: Level returns field number 1 and Name returns 2, so
	/// packet.Get(Level) gives an int without a type argument.
	/// </summary>
	static readonly Dummy<int> Level = v => 1;
	static readonly Dummy<string> Name = v => 2;

	[Fact]
	public void PacketFieldsAreSetFoundAndReadBack()
	{
		Scene.Ensure();
		var packet = new Packet();
		packet.Set(Level, 12);
		packet.Set(Name, "hero");
		packet.Set(3, new List<int> { 1, 2 });
		Assert.True(packet.Find(Level));
		Assert.False(packet.Find(4));
		Assert.Equal(12, packet.Get(Level));
		Assert.Equal("hero", packet.Get<string>(2));
		// A missing field 4 throws InternerErrorException, while the overload with a default
		// returns -1 instead.
		Assert.Throws<InternerErrorException>(() => packet.Get<int>(4));
		Assert.Equal(-1, packet.Get<int>(v => 4, -1));
		// Writing a string into field 1, which holds an int, logs one error.
		var errors = Scene.ErrorsDuring(() => packet.Set(1, "not a number"));
		Assert.Single(errors);

		packet.Set(1, 12);
		Packet loaded = Packet.LoadPacket(packet.GetOutBuffer());
		Assert.Equal(12, loaded.Get<int>(1));
		Assert.Equal("hero", loaded.Get(2, typeof(string)));
		Assert.Equal(new List<int> { 1, 2 }, loaded.Get<List<int>>(3));

		NetBuffer first = loaded.GetOutBuffer();
		NetBuffer again = Packet.LoadPacket(first).GetOutBuffer();
		// Loading the bytes again and saving them gives an identical byte sequence.
		Assert.Equal(first.buffer.AsSpan(0, first.length).ToArray(), again.buffer.AsSpan(0, again.length).ToArray());

		var update = new Packet();
		update.Set(1, 99);
		update.Set(2, "a longer name");
		// Load merges into the existing packet: fields 1 and 2 are replaced and field 3 is kept.
		loaded.Load(update.GetOutBuffer());
		Assert.Equal(99, loaded.Get<int>(1));
		Assert.Equal("a longer name", loaded.Get<string>(2));
		Assert.Equal(new List<int> { 1, 2 }, loaded.Get<List<int>>(3));
	}

	public class Inner
	{
		[ProtoMember(1)] public string label;
		[ProtoMember(2)] protected double weight;
		public double Weight { get { return weight; } set { weight = value; } }
	}

	public enum Kind { None, Hero }

	public class LoginMessage : Message
	{
		[ProtoMember(1)] public string account;
		[ProtoMember(2)] public Kind kind;
		[ProtoMember(3)] public List<string> tags = new List<string>();
		[ProtoMember(4)] public Dictionary<int, float> scores = new Dictionary<int, float>();
		[ProtoMember(5)] public Inner inner;
		[ProtoMember(6)] public Vector3f position;
		[ProtoMember(7)] public byte[] token;
		[ProtoMember(8)] public bool remember;
		[ProtoMember(9)] public long time;
		public override ushort messageId() { return 501; }
	}

	public class UnhandledMessage : Message
	{
		public override ushort messageId() { return 502; }
	}

	[Fact]
	public void MessagesAreSerializedAndDispatchedToTheirHandlers()
	{
		Scene.Ensure();
		// The id 501 matches LoginMessage.messageId, so the dispatcher can rebuild the message
		// from its bytes.
		MessageDispatcher.RegisterMessage<LoginMessage>(501);
		MessageDispatcher dispatcher = MainLogic.GameMessageDispatcher;
		var received = new List<LoginMessage>();
		dispatcher.RegisterMessageHandler<LoginMessage>(501, m => received.Add(m));
		var message = new LoginMessage
		{
			account = "player one",
			kind = Kind.Hero,
			tags = { "a", "b" },
			scores = { { 1, 1.5f }, { 2, -3f } },
			inner = new Inner { label = "x", Weight = 2.25 },
			position = new Vector3f(new Vector3(1, 2, 3)),
			token = new byte[] { 9, 8 },
			remember = true,
			time = -1234567890123,
		};
		dispatcher.Dispatch(dispatcher.serialize(message));
		LoginMessage got = Assert.Single(received);
		Assert.Equal("player one", got.account);
		Assert.Equal(Kind.Hero, got.kind);
		Assert.Equal(new[] { "a", "b" }, got.tags);
		Assert.Equal(-3f, got.scores[2]);
		Assert.Equal("x", got.inner.label);
		Assert.Equal(2.25, got.inner.Weight);
		Assert.Equal(3f, got.position.z);
		Assert.Equal(new byte[] { 9, 8 }, got.token);
		Assert.True(got.remember);
		Assert.Equal(-1234567890123, got.time);

		var copy = (LoginMessage)dispatcher.unserialize(dispatcher.serialize(message));
		Assert.Equal("player one", copy.account);
		dispatcher.Dispatch(copy);
		Assert.Equal(2, received.Count);

		// UnhandledMessage's id, 502, was never registered, so dispatch logs "unknown msg type".
		var unknown = Scene.ErrorsDuring(() => dispatcher.Dispatch(dispatcher.serialize(new UnhandledMessage())));
		Assert.Contains(unknown, e => e.Contains("unknown msg type"));
		// A second handler for 501 throws. Its error is logged, and received still grows from 2 to
		// 3, so the first handler still runs.
		dispatcher.RegisterMessageHandler<LoginMessage>(501, m => { throw new InvalidOperationException("handler failed"); });
		var failed = Scene.ErrorsDuring(() => dispatcher.Dispatch(message));
		Assert.Contains(failed, e => e.Contains("handler failed"));
		Assert.Equal(3, received.Count);
	}

	[Fact]
	public void ScriptVariablesReadAndWritePacketAndMessageFields()
	{
		Scene.Ensure();
		var go = new GameObject("Data");
		var packet = go.AddComponent<PacketVariable>();
		packet.setValue(Packet.LoadPacket(new Packet().GetOutBuffer()));
		var field = go.AddComponent<PacketFieldVariable>();
		field.data = packet;
		field.index = 4;
		field.dataType = "System.Int32";
		field.setValue(41);
		Assert.Equal(41, field.getValue());
		// The field is written into the underlying packet under number 4 as an int.
		Assert.Equal(41, packet.data.Get<int>(4));

		var proto = go.AddComponent<ProtoVariable>();
		var protoField = go.AddComponent<ProtoFieldVariable>();
		protoField.data = proto;
		protoField.index = 1;
		// Before any message is set, reading logs one error and returns null. With
		// enableNullValue, a write is dropped without logging.
		var errors = Scene.ErrorsDuring(() => Assert.Null(protoField.getValue()));
		Assert.Single(errors);
		protoField.enableNullValue = true;
		Assert.Empty(Scene.ErrorsDuring(() => protoField.setValue("dropped")));

		proto.setValue(new LoginMessage { account = "old" });
		protoField.setValue("new");
		Assert.Equal("new", protoField.getValue());
		Assert.Equal(typeof(string), protoField.getType());
		// Index 1 is ProtoMember(1), which is account, so the write lands on the message itself.
		Assert.Equal("new", ((LoginMessage)proto.getValue()).account);
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void ScriptTableCellsAreReadAsJsonOrPlainText()
	{
		// Cells are text: "12" becomes an int, "[1,2,3]" a list, and "plain text" comes back
		// unchanged. Indexes 3 and -1 are outside the three cells and give null.
		var row = new ScriptTable();
		row.Load(new List<string> { "12", "plain text", "[1,2,3]" });
		Assert.Equal(12, row.Get(0, typeof(int)));
		Assert.Equal("plain text", row.Get(1, typeof(string)));
		Assert.Equal(new List<int> { 1, 2, 3 }, row.Get(2, typeof(List<int>)));
		Assert.Null(row.Get(3, typeof(int)));
		Assert.Null(row.Get(-1, typeof(int)));
	}
}
