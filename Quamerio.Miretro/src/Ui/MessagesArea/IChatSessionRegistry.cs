/*
 * Keeps track of callsigns: add one, remove one, and check whether it is held.
 */
namespace Quamerio.Miretro.Ui.MessagesArea;

public interface IChatSessionRegistry
{
    bool Contains(string callsign);
    void Add(string callsign);
    void Remove(string callsign);
}
