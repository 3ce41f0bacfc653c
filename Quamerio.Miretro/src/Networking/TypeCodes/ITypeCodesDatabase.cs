/*
 * Fetches the aircraft type list and hands out what was last loaded.
 */
namespace Quamerio.Miretro.Networking.TypeCodes;

public interface ITypeCodesDatabase
{
    Task DownloadTypeCodes();
    IEnumerable<TypeCodeItem> GetAll();
}
