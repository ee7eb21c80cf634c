/*
 * A reusable message with its content, format, line ending and category.
 */
namespace VelveNor.App.Models;

public sealed class MessageTemplate
{
    /// <summary>
    /// Each new instance gets a fresh 32-digit hex GUID without dashes.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Format { get; set; } = "Text";
    public string LineEnding { get; set; } = "None";
    public string Category { get; set; } = "General";
}
