using System.Globalization;

namespace Quamerio.Network;

/// <summary>
/// One line of the protocol: the type and its fields joined by colons, ended by a newline
/// ("RADIO:DLH12:22800:hello"). Each type has a fixed number of fields (PacketType says which);
/// the last takes the rest of the line, so free text may hold colons.
/// </summary>
public sealed record Packet(PacketType Type, params string[] Fields)
{
    public string this[int index] => Fields[index];

    public static int FieldCount(PacketType type) => type switch
    {
        PacketType.Login => 8,
        PacketType.Pos => 8,
        PacketType.Atc => 4,
        PacketType.Radio or PacketType.Pm or PacketType.Info or PacketType.Config => 3,
        PacketType.Broadcast or PacketType.Freq or PacketType.AtisReq or PacketType.Atis
            or PacketType.NameReq or PacketType.Name or PacketType.Selcal => 2,
        PacketType.Quit => 0,
        _ => 1
    };

    /// <summary>
    /// Null for an unknown type or a line with too few fields.
    /// </summary>
    public static Packet? Parse(string line)
    {
        var parts = line.Split(':', 2);
        if (!parts[0].All(char.IsLetter) || !Enum.TryParse<PacketType>(parts[0], true, out var type))
            return null;

        var count = FieldCount(type);
        var fields = count == 0 ? [] : (parts.Length > 1 ? parts[1] : string.Empty).Split(':', count);
        return fields.Length == count ? new Packet(type, fields) : null;
    }

    public double Number(int index) => double.Parse(Fields[index], CultureInfo.InvariantCulture);

    public int[] Frequencies(int index) =>
        Fields[index].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

    public static string Format(double value) => value.ToString(CultureInfo.InvariantCulture);

    public static string Format(IEnumerable<int> frequencies) => string.Join(',', frequencies);

    /// <summary>
    /// The wire form, without the newline; line breaks in the text become spaces.
    /// </summary>
    public override string ToString() =>
        string.Join(':', [Type.ToString().ToUpperInvariant(), .. Fields]).ReplaceLineEndings(" ");
}
