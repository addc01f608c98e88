// The core library's implicit usings, written out so that every tool that compiles the
// source folders (the build and ../shared/gaps) sees the same names.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Net.Http;
global using System.Threading;
global using System.Threading.Tasks;
