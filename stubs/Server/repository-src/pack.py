# Stand-in sample data: rebuilds ../repository/<FullName>.zip from each <FullName>/ folder here (fixed timestamps, run.sh 0755).
import os, zipfile
here = os.path.dirname(os.path.abspath(__file__))
for name in sorted(d for d in os.listdir(here) if os.path.isdir(os.path.join(here, d))):
    with zipfile.ZipFile(os.path.join(here, "..", "repository", name + ".zip"), "w", zipfile.ZIP_DEFLATED) as z:
        for entry in ["package.json", "README.txt", "files/run.sh"]:
            info = zipfile.ZipInfo(entry, (2024, 1, 1, 0, 0, 0)); info.external_attr = (0o100755 if entry.endswith(".sh") else 0o100644) << 16
            info.compress_type = zipfile.ZIP_DEFLATED; z.writestr(info, open(os.path.join(here, name, entry), "rb").read())
