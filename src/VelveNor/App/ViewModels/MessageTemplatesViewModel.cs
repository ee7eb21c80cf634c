/*
 * Backs an edit form for message templates. The Templates list holds the results of searching the
 * service with SearchText and is reloaded after every change. Selecting a template copies its
 * fields into the form properties. Save builds a new template from the form, and Update writes the
 * form back into the selected template and then stores it. Duplicate copies the selected
 * template's stored values, not the form, under a " (Copy)" name. Delete removes the selected
 * template by its Id.
 */
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Models;
using VelveNor.App.Services.Templates;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelveNor.App.ViewModels;

public partial class MessageTemplatesViewModel : ObservableObject
{
    private readonly IMessageTemplateService _service;
    public ObservableCollection<MessageTemplate> Templates { get; } = new();
    [ObservableProperty] private MessageTemplate? _selected;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _content = string.Empty;
    [ObservableProperty] private string _format = "Text";
    [ObservableProperty] private string _lineEnding = "None";
    [ObservableProperty] private string _category = "General";

    public MessageTemplatesViewModel(IMessageTemplateService service)
    {
        _service = service;
        Refresh();
    }

    [RelayCommand]
    private void Refresh()
    {
        Templates.Clear();
        // Changing SearchText does not reload the list by itself; the filter applies only when
        // Refresh runs.
        foreach (var t in _service.Search(SearchText)) Templates.Add(t);
    }

    [RelayCommand]
    private void Save()
    {
        // A new template is always added, even while one is selected; its Id is not set here.
        var template = new MessageTemplate { Name = Name, Description = Description, Content = Content, Format = Format, LineEnding = LineEnding, Category = Category };
        _service.Add(template);
        Refresh();
    }

    [RelayCommand]
    private void Update()
    {
        if (Selected is null) return;
        // The selected object itself is changed before the service is called, so the shown
        // instance shows the edits right away.
        Selected.Name = Name;
        Selected.Description = Description;
        Selected.Content = Content;
        Selected.Format = Format;
        Selected.LineEnding = LineEnding;
        Selected.Category = Category;
        _service.Update(Selected);
        Refresh();
    }

    [RelayCommand]
    private void Delete() { if (Selected is not null) { _service.Delete(Selected.Id); Refresh(); } }

    [RelayCommand]
    private void Duplicate()
    {
        if (Selected is null) return;
        // Unsaved edits in the form are ignored; the copy takes the selected template's current
        // values.
        _service.Add(new MessageTemplate { Name = Selected.Name + " (Copy)", Description = Selected.Description, Content = Selected.Content, Format = Selected.Format, LineEnding = Selected.LineEnding, Category = Selected.Category });
        Refresh();
    }

    partial void OnSelectedChanged(MessageTemplate? value)
    {
        // Clearing the selection keeps the last form values, so a later Save reuses them.
        if (value is null) return;
        Name = value.Name;
        Description = value.Description;
        Content = value.Content;
        Format = value.Format;
        LineEnding = value.LineEnding;
        Category = value.Category;
    }

    /// <summary>
    /// These option lists include the form defaults, "Text" and "None".
    /// </summary>
    public IReadOnlyList<string> Formats => ["Text", "HEX"];
    public IReadOnlyList<string> LineEndings => ["None", "CR", "LF", "CRLF"];
}
