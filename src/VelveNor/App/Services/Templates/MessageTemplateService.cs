using System.IO;
using System.Text.Json;
using VelveNor.App.Helpers;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Templates;

public sealed class MessageTemplateService : IMessageTemplateService
{
    private readonly List<MessageTemplate> _templates = new();
    public MessageTemplateService()
    {
        Load();
    }

    /// <summary>
    /// Hands out a copy, so callers cannot change the internal list.
    /// </summary>
    public IReadOnlyList<MessageTemplate> GetAll() => _templates.ToList();

    public void Add(MessageTemplate template)
    {
        // A blank Id gets a Guid in "N" format (32 hex digits, no dashes) so Update and Delete can
        // match it later.
        if (string.IsNullOrWhiteSpace(template.Id)) template.Id = Guid.NewGuid().ToString("N");
        _templates.Add(template);
        SaveAll();
    }

    public void Update(MessageTemplate template)
    {
        // An unknown Id changes nothing, but the file is still rewritten.
        var index = _templates.FindIndex(t => t.Id == template.Id);
        if (index >= 0) _templates[index] = template;
        SaveAll();
    }

    public void Delete(string id)
    {
        // Removes every template with this Id, including duplicates; with no match the file is
        // still rewritten.
        _templates.RemoveAll(t => t.Id == id);
        SaveAll();
    }

    public IReadOnlyList<MessageTemplate> Search(string filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return GetAll();
        filter = filter.Trim();
        // Name, Description, Category and Content must be non-null here, since Contains is called
        // on each of them.
        return _templates.Where(t => t.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                     || t.Description.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                     || t.Category.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                     || t.Content.Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    public void SaveAll()
    {
        var path = FilePathHelper.TemplatesPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(_templates, JsonOptions));
    }

    public void EnsureDefaults()
    {
        // Defaults are added only to an empty list, so deleting every template brings the defaults
        // back on the next load.
        if (_templates.Count > 0) return;
        _templates.AddRange(DefaultTemplates());
        SaveAll();
    }

    private void Load()
    {
        try
        {
            var path = FilePathHelper.TemplatesPath;
            if (File.Exists(path))
            {
                var loaded = JsonSerializer.Deserialize<List<MessageTemplate>>(File.ReadAllText(path), JsonOptions);
                if (loaded is not null) _templates.AddRange(loaded);
            }
        }
        catch
        {
            // Deserialize throws before AddRange, so the list holds only the defaults. Returning
            // skips EnsureDefaults, so they stay in memory and the file is not rewritten until the
            // next change.
            _templates.AddRange(DefaultTemplates());
            return;
        }
        EnsureDefaults();
    }

    private static IEnumerable<MessageTemplate> DefaultTemplates() => new[]
    {
        new MessageTemplate { Name = "Simple Hello", Description = "Basic text greeting", Content = "HELLO", Format = "Text", LineEnding = "CRLF", Category = "General" },
        new MessageTemplate { Name = "Status Request", Description = "Request device status", Content = "STATUS?", Format = "Text", LineEnding = "CRLF", Category = "Commands" },
        new MessageTemplate { Name = "CRLF Command Example", Description = "Command with line ending", Content = "READ", Format = "Text", LineEnding = "CRLF", Category = "Commands" },
        new MessageTemplate { Name = "HEX Example", Description = "Sample HEX payload", Content = "01 02 0A FF", Format = "HEX", LineEnding = "None", Category = "HEX" }
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
}
