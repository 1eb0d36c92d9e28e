/*
 * Wraps one search's arguments, of any type, in a record.
 */
namespace DesktopClient.Agent.Library;

public record SearchItem<TArgs>(TArgs SearchArguments);
