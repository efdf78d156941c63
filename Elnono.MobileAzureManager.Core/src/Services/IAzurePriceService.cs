/*
 * Prices a virtual machine with no currency given, for a given Currency, or for a two-letter ISO
 * language name.
 */
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
  public interface IAzurePriceService
  {
    double GetPrice(VirtualMachine virtualMachine);
    double GetPrice(VirtualMachine virtualMachine, Currency currency);
    double GetPrice(VirtualMachine virtualMachine, string twoLetterIsoLanguageName);
  }
}
