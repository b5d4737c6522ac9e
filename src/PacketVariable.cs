/*
 * Holds a Packet and records its payload type name in dataType as the Packet full name, a '#', the
 * name, then another '#'.
 */
using System;

public class PacketVariable : ScriptVariable
{
    public Packet data;

    public string GetPacketDataTypeName()
    {
        // Strips the prefix and both '#' marks: if the full name has length n and dataType has
        // length n+5, it takes 3 characters from position n+1, giving Foo for a Foo payload.
        return dataType.Substring(typeof(Packet).FullName.Length + 1, dataType.Length - typeof(Packet).FullName.Length - 2);
    }

    public void SetPacketDataTypeName(Type packetDataType)
    {
        dataType = typeof(Packet).FullName + "#" + packetDataType.Name + "#";
    }

    static public string GetPacketVariableTypeName(Type packetDataType)
    {
        return typeof(Packet).FullName + "#" + packetDataType.Name + "#";
    }

    public override object getValue()
    {
        return data;
    }

    public override void setValue(object data)
    {
        this.data = (Packet) data;
    }

    public override Type getType()
    {
        return typeof(Packet);
    }
}
