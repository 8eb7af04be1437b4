/*
 * Connects to a CAD application that is already running, found through its ProgID, and reads
 * points the user picks there through the active document's Utility object. Attach must succeed
 * before FocusCad or any pick, because they all work through the stored application object, and
 * Detach releases that object. Every pick is wrapped in Pick, which turns a COMException into
 * null, so a pick that fails or is cancelled ends the sequence and the method returns null. Picked
 * coordinates go through ToVector into the scene's axes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AstraSW.Math.LinearAlgebra;

namespace BuildingDesign.CAD
{
    /// <summary>
    /// Bridge to a CAD application that offers its automation object through COM under a ProgID; points are
    /// picked with the user's mouse in the CAD application.
    /// </summary>
    public abstract class CADInteropBase : ICADInterop
    {
        private readonly string _progId;
        /// <summary>
        /// Null until Attach succeeds and again after Detach.
        /// </summary>
        private dynamic _application;

        protected CADInteropBase(string progId)
        {
            _progId = progId;
        }

        [DllImport("ole32.dll")]
        private static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string progId, out Guid clsid);

        [DllImport("oleaut32.dll")]
        private static extern int GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object application);

        /// <summary>
        /// Resolves the ProgID to a CLSID and then asks COM for the running instance. The second
        /// call is skipped if the first one fails, and any non-zero HRESULT gives false without
        /// touching _application.
        /// </summary>
        public bool Attach()
        {
            try
            {
                Guid clsid;
                object application;
                if (CLSIDFromProgID(_progId, out clsid) != 0 || GetActiveObject(ref clsid, IntPtr.Zero, out application) != 0)
                {
                    return false;
                }
                _application = application;
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        public void Detach()
        {
            if (_application != null)
            {
                // Nulling the field afterwards makes a second Detach do nothing.
                Marshal.ReleaseComObject(_application);
                _application = null;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        public void FocusCad()
        {
            _application.Visible = true;
            // HWND is read dynamically, so it is cast to long before it becomes an IntPtr.
            SetForegroundWindow(new IntPtr((long)_application.HWND));
        }

        public IList<Vector3> GetTwoCorners()
        {
            return GetTwo((utility, first) => utility.GetCorner(first, "\nOpposite corner: "));
        }

        public IList<Vector3> GetPoint()
        {
            dynamic utility = _application.ActiveDocument.Utility;
            // Type.Missing passes no base point, so no rubber-band line is drawn from an earlier
            // point.
            object point = Pick(() => utility.GetPoint(Type.Missing, "\nPoint: "));
            return point == null ? null : new[] { ToVector(point) };
        }

        public IList<Vector3> GetTwoPoints()
        {
            return GetTwo((utility, first) => utility.GetPoint(first, "\nSecond point: "));
        }

        public void GetPoints(Action<IList<Vector3>> callback)
        {
            // Utility is read on the calling thread. The loop then runs on the thread pool, so the
            // callback is also invoked there.
            dynamic utility = _application.ActiveDocument.Utility;
            Task.Run(() =>
            {
                var points = new List<Vector3>();
                object last = Type.Missing;
                while (true)
                {
                    // Each pick after the first uses the previous point as its base point. After
                    // three picks and Enter, the callback gets three vectors; with no pick at all,
                    // it gets null.
                    object point = Pick(() => utility.GetPoint(last, points.Count == 0 ? "\nFirst point: " : "\nNext point <Enter to finish>: "));
                    if (point == null)
                    {
                        break;
                    }
                    points.Add(ToVector(point));
                    last = point;
                }
                callback(points.Count > 0 ? points : null);
            });
        }

        /// <summary>
        /// The second pick gets the first point as its base, both for GetCorner and GetPoint. The
        /// result holds both points, or null if either pick gives null.
        /// </summary>
        private IList<Vector3> GetTwo(Func<dynamic, object, object> second)
        {
            dynamic utility = _application.ActiveDocument.Utility;
            object first = Pick(() => utility.GetPoint(Type.Missing, "\nFirst point: "));
            object other = first == null ? null : Pick(() => second(utility, first));
            return other == null ? null : new[] { ToVector(first), ToVector(other) };
        }

        private static object Pick(Func<object> pick)
        {
            try
            {
                return pick();
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// The CAD application works with Z up; the program's scene has E2 up, so a picked point is turned into
        /// the scene's axes.
        /// </summary>
        private static Vector3 ToVector(object point)
        {
            // The pick result is taken to be an array of x, y and z.
            var coordinates = (double[])point;
            return BuildingDesignInitialization.ToCadRotation.TransformPoint(new Vector3(coordinates[0], coordinates[1], coordinates[2]));
        }
    }
}
