/*
 * Collects certificates and public keys from smartcard providers named by string: any number of
 * PKCS#11 libraries, told apart by path, and one CAPI provider on Windows. AddProvider must run
 * before GetCertificates or GetKeys. Each of those queries the CAPI provider first, then each
 * PKCS#11 provider in the order it was added, appending into one list that is returned as an
 * array.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Daldevel.Protocols.Core
{
  internal class Smartcard
  {

    private Capi capiProvider;
    private readonly List<Pkcs11> pkcsProviders = new List<Pkcs11>();
    private Upper upper;

    public Smartcard(Upper upper)
    {
      this.upper = upper;
    }

    public void AddProvider(String provider)
    {
      if (String.IsNullOrEmpty(provider))
      {
        return;
      }

      // A spec splits at the first colon, so "PKCS11:lib.so" gives provider "PKCS11" and path
      // "lib.so"; with no colon the whole string serves as both name and path. Names other than
      // PKCS11, or CAPI off Windows, are ignored without error.
      String path = provider;
      int index = provider.IndexOf(':');

      if (index >= 0)
      {
        path = provider.Substring(index + 1);
        provider = provider.Substring(0, index);
      }

      //
      // For CAPI, see https://learn.microsoft.com/en-us/windows/win32/seccertenroll/about-x-509-public-key-certificates
      //

      if (provider == "PKCS11")
      {
        Pkcs11 pkcs;
        // Avoid duplicates
        foreach (Pkcs11 p in pkcsProviders)
        {
          // Duplicates are matched on the exact path string only.
          if (path == p.Path)
          {
            return;
          }
        }
        pkcs = Pkcs11.Create(upper);
        if (upper.VerboseLevel > 1)
        {
          upper.LogVerbose("Opening PKCS11 provider: " + path);
        }
        pkcs.Open(path);
        pkcsProviders.Add(pkcs);
      }
      else if (provider == "CAPI" && OperatingSystem.IsWindows())
      {
        if (upper.VerboseLevel > 1)
        {
          upper.LogVerbose("Opening CAPI provider");
        }
        // A second CAPI registration replaces the earlier provider object instead of adding
        // another.
        capiProvider = new Capi(upper);
        capiProvider.Open();
      }
    }

    public X509Certificate2[] GetCertificates()
    {
      List<X509Certificate2> certificates = new List<X509Certificate2>();

      if (OperatingSystem.IsWindows() && capiProvider != null)
      {
        capiProvider.GetCertificates(certificates);
      }

      foreach (Pkcs11 p in pkcsProviders)
      {
        p.GetCertificates(certificates);
      }
      return certificates.ToArray();
    }

    public PublicKey[] GetKeys()
    {
      List<PublicKey> keys = new List<PublicKey>();

      if (OperatingSystem.IsWindows() && capiProvider != null)
      {
        capiProvider.GetKeys(keys);
      }

      foreach (Pkcs11 p in pkcsProviders)
      {
        p.GetKeys(keys);
      }

      return keys.ToArray();
    }
  }
}
