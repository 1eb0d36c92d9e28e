/*
 * Wraps an Interaction object, which is created at construction so a new Client starts with it
 * non-null and all its flags false.
 */
namespace DesktopClient.Shared.RestApi.Models;

public class Client
{
    public Interaction Interaction { get; set; } = new();
}
