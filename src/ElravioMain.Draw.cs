using System;
using System.Collections.Generic;
namespace IxriZa
{
    public partial class ElravioMain
    {
        internal void DrawPage(bool isOverflow) { throw new NotImplementedException(); }
        internal int CountLines(Dictionary<string, DataCategory> categories, StubFile checkStub, StubFile overflowStub) { throw new NotImplementedException(); }
        private void ProcessPDF() { throw new NotImplementedException(); }
    }
}
