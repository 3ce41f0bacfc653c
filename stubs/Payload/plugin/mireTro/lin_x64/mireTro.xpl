Stands in for the mireTro X-Plane plugin binary: the installer needs a plugin package that
holds an .xpl file (stubs/Payload/README.md).
