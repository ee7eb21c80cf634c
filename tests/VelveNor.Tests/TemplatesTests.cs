using VelveNor.App.Helpers;
using VelveNor.App.Services.Templates;
using VelveNor.App.ViewModels;
using Xunit;

namespace VelveNor.Tests;

public class TemplatesTests
{
    /// <summary>
    /// Each test starts with no templates file, so the defaults get seeded.
    /// </summary>
    public TemplatesTests() => TempConfig.Use();

    [Fact]
    public void Defaults_appear_on_first_use_and_an_unreadable_file_is_not_overwritten()
    {
        var vm = new MessageTemplatesViewModel(new MessageTemplateService());
        // These four names, in this order, are the built-in defaults.
        Assert.Equal(["Simple Hello", "Status Request", "CRLF Command Example", "HEX Example"], vm.Templates.Select(t => t.Name));

        // Invalid JSON replaces the saved templates.
        File.WriteAllText(FilePathHelper.TemplatesPath, "[{ broken");
        // A service that cannot parse the file still offers the four defaults.
        Assert.Equal(4, new MessageTemplateService().GetAll().Count);
        // The unreadable file is left exactly as it was, not rewritten.
        Assert.Equal("[{ broken", File.ReadAllText(FilePathHelper.TemplatesPath));
    }

    [Fact]
    public void Adds_edits_searches_and_deletes_and_a_new_service_reads_them_back()
    {
        var vm = new MessageTemplatesViewModel(new MessageTemplateService());
        vm.Name = "Reset";
        vm.Content = "RST";
        vm.Category = "Device";
        vm.SaveCommand.Execute(null);

        vm.Selected = vm.Templates.Single(t => t.Name == "Reset");
        vm.Content = "RESET";
        vm.LineEnding = "CRLF";
        vm.UpdateCommand.Execute(null);

        // Lowercase text still finds "Reset", so the search ignores case.
        vm.SearchText = "reset";
        vm.RefreshCommand.Execute(null);
        var found = Assert.Single(vm.Templates);
        Assert.Equal(("RESET", "CRLF"), (found.Content, found.LineEnding));

        var reloaded = new MessageTemplateService().GetAll();
        // The four defaults plus the one added.
        Assert.Equal(5, reloaded.Count);
        Assert.Equal("RESET", reloaded.Single(t => t.Name == "Reset").Content);

        vm.Selected = vm.Templates.Single();
        vm.DeleteCommand.Execute(null);
        Assert.Empty(vm.Templates);
        // After the delete, a fresh service reads only the four defaults again.
        Assert.Equal(4, new MessageTemplateService().GetAll().Count);
    }
}
