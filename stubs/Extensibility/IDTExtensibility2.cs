// Stand-in for Extensibility.dll, the assembly of the connection interface an Office host calls on a COM add-in.
// Nothing here calls that interface; the installer's dependency check only needs the file beside ObroVik.MSO.dll.
