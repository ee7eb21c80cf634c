/*
 * Tags a log entry as received, sent, informational or an error.
 */
namespace VelveNor.App.Models;

public enum MessageDirection
{
    Rx,
    Tx,
    Info,
    Error
}
