/*
 * Contract for storing message templates: list, add, update, delete by id and search by a filter
 * string.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Templates;

public interface IMessageTemplateService
{
    IReadOnlyList<MessageTemplate> GetAll();

    void Add(MessageTemplate template);

    void Update(MessageTemplate template);

    void Delete(string id);

    IReadOnlyList<MessageTemplate> Search(string filter);
}
