#!/usr/bin/env bash
# STAND-IN for Windows configuration that Mono lacks: Windows registers the default cryptographic
# provider of each type under HKLM\SOFTWARE\Microsoft\Cryptography\Defaults\Provider Types.
# NortaVan.Cryptography (ProviderKeyInfo) reads there the name of the provider that holds a software
# key. This script writes, into Mono's registry (/etc/mono/registry), the name that Windows
# registers for provider type 1. Run it once, as root, before signing.
set -euo pipefail
csharp -e 'using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography\Defaults\Provider Types\Type 001")) key.SetValue("Name", "Microsoft Strong Cryptographic Provider");'
echo "Provider type 1: Microsoft Strong Cryptographic Provider"
