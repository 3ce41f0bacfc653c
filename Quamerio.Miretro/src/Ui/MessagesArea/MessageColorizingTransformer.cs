/*
 * Colours each line of the message editor according to the message type recorded for that line.
 * For each rendered line it finds the view model's LineMetadata entry with the same line number.
 * It maps the entry's MessageType to a colour role and looks up the brush for that role in the
 * application resources. When no matching brush resource exists, it parses the role's default
 * colour string instead.
 */
using System.Linq;
using Avalonia;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using Quamerio.Miretro.Config;

namespace Quamerio.Miretro.Ui.MessagesArea
{
    public class MessageColorizingTransformer : DocumentColorizingTransformer
    {
        private readonly BaseTabViewModel _viewModel;

        public MessageColorizingTransformer(BaseTabViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            var lineNumber = line.LineNumber;
            // The entry is matched on AvaloniaEdit's 1-based line number, so LineMetadata must use
            // the same numbering.
            var messageType = _viewModel.LineMetadata.FirstOrDefault(m => m.LineNumber == lineNumber).Type;

            var foreground = GetBrush(messageType);

            // The range spans the whole line from its start offset to its end offset, so every
            // visual element on it gets the same foreground.
            ChangeLinePart(line.Offset, line.EndOffset, (AvaloniaEdit.Rendering.VisualLineElement element) =>
            {
                element.TextRunProperties.SetForegroundBrush(foreground);
            });
        }

        private static ISolidColorBrush GetBrush(MessageType messageType)
        {
            var role = GetColorRole(messageType);
            var resourceKey = MessageColorDefaults.GetResourceKey(role);

            // The lookup passes no theme variant and accepts the resource only if it is a solid
            // colour brush. Any other resource type falls back to the default.
            if (Application.Current?.Resources.TryGetResource(resourceKey, null, out var resource) == true
                && resource is ISolidColorBrush brush)
            {
                return brush;
            }

            var fallback = MessageColorDefaults.GetDefault(role);
            // The fallback builds a new brush on every call.
            return new SolidColorBrush(Color.Parse(fallback));
        }

        private static MessageColorRole GetColorRole(MessageType messageType)
        {
            // Each MessageType maps to the role of the same name. An unmapped value throws
            // ApplicationException while the line is being coloured.
            return messageType switch
            {
                MessageType.Server => MessageColorRole.Server,
                MessageType.IncomingPrivate => MessageColorRole.IncomingPrivate,
                MessageType.OutgoingPrivate => MessageColorRole.OutgoingPrivate,
                MessageType.IncomingRadioPrimary => MessageColorRole.IncomingRadioPrimary,
                MessageType.IncomingRadioSecondary => MessageColorRole.IncomingRadioSecondary,
                MessageType.OutgoingRadio => MessageColorRole.OutgoingRadio,
                MessageType.Broadcast => MessageColorRole.Broadcast,
                MessageType.Wallop => MessageColorRole.Wallop,
                MessageType.Info => MessageColorRole.Info,
                MessageType.Notes => MessageColorRole.Notes,
                MessageType.Warning => MessageColorRole.Warning,
                MessageType.Error => MessageColorRole.Error,
                _ => throw new System.ApplicationException($"Unknown message type: {messageType}"),
            };
        }
    }
}
