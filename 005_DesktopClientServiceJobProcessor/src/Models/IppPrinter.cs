/*
 * Printer identity with value equality over both its Id and Name.
 */
namespace DesktopClient.Service.JobProcessor.Models;

public record IppPrinter(int Id, string Name);
