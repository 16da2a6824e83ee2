using System;
using CrtImplementationDetails;

namespace PDFLib
{
    // The other half of Module1 (native helpers of the original C++/CLI assembly), declared from its
    // call sites in Module1.cs so that file compiles unchanged. Nothing calls Module1 at run time.
    internal partial class Module1
    {
        internal static int ve;
        internal static bool vb, vd, vg, vj;
        internal static uint __scrt_native_dllmain_reason;
        internal static __scrt_native_startup_state __scrt_current_native_startup_state;
        internal static unsafe delegate*<void>* vv;
        internal static unsafe delegate*<void>* vz;
        internal static ulong vw;

        internal static extern unsafe void* asp(ulong size);
        internal static extern void wk();
        internal static extern bool aws();
        internal static extern bool awt();
        internal static extern void aww();
        internal static extern void axn();
        internal static extern void ayc();
        internal static extern void aya(object value);
        internal static extern object ayb();
        internal static extern void _exit_callback();
        internal static extern void _app_exit_callback();
        internal static extern unsafe void axk(LanguageSupport* a);
        internal static extern unsafe void ade(PDFDocument* a);
        internal static extern unsafe void adr(PDFDocument* a);
        internal static extern unsafe eAttrType abp(PDFAnnotation* a, ulong attridx);
        internal static extern unsafe void ahp(std.dh* a);
        internal static extern unsafe void ahr(std.bv* a);
        internal static extern unsafe void ahn(std.dg* a);
        internal static extern unsafe void ahl(std.ck* a);
        internal static extern unsafe void ahj(std.ca* a);
        internal static extern unsafe void ahh(std.cg* a);
        internal static extern unsafe void ahf(std.cd* a);
        internal static extern unsafe void ahd(std.ch* a);
        internal static extern unsafe void agv(std.dd* a);
        internal static extern unsafe void agt(std.dc* a);
        internal static extern unsafe void agr(std.db* a);
        internal static extern unsafe void agp(std.cz* a);
        internal static extern unsafe void aga(std.cn* a);
        internal static extern unsafe void agc(std.co* a);
        internal static extern unsafe void agg(std.ce* a);
        internal static extern unsafe void agi(std.cf* a);
        internal static extern unsafe void agj(std.cu* a);
        internal static extern unsafe void agl(std.cw* a);
        internal static extern unsafe void agw(std.de* a);
        internal static extern unsafe void aha(std.df* a);
        internal static extern unsafe void ahs(std.bt* a);
        internal static extern unsafe void ahx(std.bt* a, std.bt* right);
        internal static extern unsafe void aet(std.bx* a);
        internal static extern unsafe void aqb(std.cc* a);
        internal static extern unsafe void aqa(std.cj* a);
    }
}
