/*
 * Field-less event record; its type alone signals the event, so instances compare equal.
 */
namespace Quamerio.Miretro.Events;

public record AskToDownloadModelSet;
