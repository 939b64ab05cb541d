/*
 * Converts results and packages from the core Jalmemex.AdvancedPackageManager.Model types into the
 * client's Model.AdvancedPackageManager types through overloads of ToServiceModel. Each result
 * overload checks HasError first and carries only the error across. Otherwise it hands off to the
 * Package and InstallationStatus overloads, so a list result maps every item through both. The
 * mapper has no fields, so one instance can serve any number of calls.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Client.Mapper {
    public class ModelToServiceModelMapper {
        public ModelToServiceModelMapper() {
        }

        public Model.AdvancedPackageManager.ListPackagesResult ToServiceModel(Jalmemex.AdvancedPackageManager.Model.ListPackagesResult otherListPackagesResult) {
            // An errored result yields a client result that holds only the error, and Items is not
            // read in that case.
            if (otherListPackagesResult.HasError) {
                return new Model.AdvancedPackageManager.ListPackagesResult(otherListPackagesResult.Error);
            }

            var packageItems = new List<Model.AdvancedPackageManager.ListPackagesResult.PackageItem>();
            // Items are mapped in their original order, each pairing the converted package with
            // its converted status.
            otherListPackagesResult.Items.ForEach(otherPackageItem => {
                var packageItem = new Model.AdvancedPackageManager.ListPackagesResult.PackageItem(ToServiceModel(otherPackageItem.Package), ToServiceModel(otherPackageItem.InstallationStatus));
                packageItems.Add(packageItem);
            });

            return new Model.AdvancedPackageManager.ListPackagesResult(packageItems);
        }

        public Model.AdvancedPackageManager.InstallPackageResult ToServiceModel(Jalmemex.AdvancedPackageManager.Model.InstallPackageResult otherInstallPackageResult) {
            if (otherInstallPackageResult.HasError) {
                return new Model.AdvancedPackageManager.InstallPackageResult(otherInstallPackageResult.Error);
            } else return new Model.AdvancedPackageManager.InstallPackageResult(ToServiceModel(otherInstallPackageResult.Package));
        }

        public Model.AdvancedPackageManager.UninstallPackageResult ToServiceModel(Jalmemex.AdvancedPackageManager.Model.UninstallPackageResult otherUninstallPackageResult) {
            if (otherUninstallPackageResult.HasError) {
                return new Model.AdvancedPackageManager.UninstallPackageResult(otherUninstallPackageResult.Error);
            } else return new Model.AdvancedPackageManager.UninstallPackageResult(ToServiceModel(otherUninstallPackageResult.Package));
        }

        public Model.AdvancedPackageManager.Package ToServiceModel(Jalmemex.AdvancedPackageManager.Model.Package otherPackage) {
            var package = new Model.AdvancedPackageManager.Package();
            package.Name = otherPackage.Name;
            package.ShortName = otherPackage.ShortName;
            package.FullName = otherPackage.FullName;
            package.Version = otherPackage.Version.ToStringShortFormat();
            package.Platform = otherPackage.Platform.ToStringShortFormat();
            // Optional parts are copied only when their Has flag is set; otherwise the client
            // property keeps whatever value the new Package starts with.
            if (otherPackage.HasTargetPlatform) {
                package.TargetPlatform = otherPackage.TargetPlatform.ToStringShortFormat();
            }
            package.Description = otherPackage.Description;
            package.Author = otherPackage.Author;
            package.License = otherPackage.License;
            package.Tags = new HashSet<string>(otherPackage.Tags);
            // Attributes and ResolvedAttributes go into new dictionaries, so later changes to the
            // client package do not reach the source package.
            if (otherPackage.HasAttributes) {
                package.Attributes = new Dictionary<string, string>(otherPackage.Attributes);
            }
            if (otherPackage.HasResolvedAttributes) {
                package.ResolvedAttributes = new Dictionary<string, string>(otherPackage.ResolvedAttributes);
            }
            return package;
        }

        public Model.AdvancedPackageManager.InstallationStatus ToServiceModel(Jalmemex.AdvancedPackageManager.Model.InstallationStatus otherInstallationStatus) {
            // Statuses are matched by name, not by numeric value, so INSTALLED in the core enum
            // becomes the client INSTALLED. A value with no name makes GetName return null, and so
            // does a name the client enum lacks; in either case TryParse fails and the
            // ArgumentException is thrown.
            var installationStatusString = System.Enum.GetName(typeof(Jalmemex.AdvancedPackageManager.Model.InstallationStatus), otherInstallationStatus);
            Model.AdvancedPackageManager.InstallationStatus result;
            if (System.Enum.TryParse(installationStatusString, out result)) {
                return result;
            } else throw new System.ArgumentException(string.Format("Invalid installation status: {0}", installationStatusString));
        }
    }
}
