/*
 * Namespaces that the scanner manager files import but from which they use no type.
 */
namespace ScannerFactory
{
}

namespace ScannerFactory.HttpFeatures
{
}

namespace DcpsInstallerUtililty
{
}
