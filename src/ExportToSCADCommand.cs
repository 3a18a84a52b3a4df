/*
 * Exports structural elements of the active Revit document to a plain-text .r2s file, one record
 * per element, through the shared StreamWriter sw. Execute opens the file and walks either the
 * current selection or, when nothing is selected, all family instances, then walls, then floors.
 * Beams, braces and columns get a "#0" record: axis chords, a section code with angle and
 * dimensions from writeFrame, material values and the name. Floors get "#2" and walls get "#3":
 * tessellated analytical curves are merged into unique points, linked into index edges (rebro),
 * chained into contours and written as polygons with holes. Non-planar walls go to writeBadWall,
 * which cuts them into four-point faces. Lengths are converted from Revit feet to metres, and
 * numbers are formatted through ni.
 */
namespace RevitToSCAD2012O
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using Autodesk.Revit;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.Attributes;


    /// <summary>
    /// Revit external command. Execute is the entry point, and the fields below carry state between
    /// the write methods during one run. sw is assigned only in Execute, so no write method may be
    /// called before Execute has opened the file.
    /// </summary>
    [Transaction(TransactionMode.Automatic), Regeneration(RegenerationOption.Manual)]
    public class ExportToSCADCommand : IExternalCommand
    {
        /// <summary>
        /// Shared invariant format for every number written. With "n" and these settings, 1234.5
        /// becomes "1234.500000000": a dot as decimal separator, no grouping and nine decimals,
        /// whatever the machine's culture is.
        /// </summary>
        public NumberFormatInfo ni = new System.Globalization.NumberFormatInfo();
        /// <summary>
        /// Multiplies lengths stored in feet to give metres; for example, 10 ft times 0.3048 gives
        /// 3.048 m.
        /// </summary>
        public const double FeetToMetr = 0.3048;
        /// <summary>
        /// Equals 1 / FeetToMetr. Material Young's modulus values are multiplied by it once, and
        /// unit weight is multiplied by its square.
        /// </summary>
        public const double KYoung = 3.280839895013123;
        /// <summary>
        /// Set in Execute from the document's DisplayUnitSystem cast to int, and passed to the
        /// Form1 dialog in writeBadWall.
        /// </summary>
        public int UnitSys;
        /// <summary>
        /// Makes writeBadWall show its options dialog only on the first non-planar wall of this
        /// command object; later walls reuse par.
        /// </summary>
        public Boolean wasbadwall = false;
        /// <summary>
        /// Stored by Execute; FamilyInstance uses it to reach the active document when it resolves
        /// a material id.
        /// </summary>
        public ExternalCommandData cmdData;
        public UIApplication app;
        /// <summary>
        /// Options returned by the Form1 dialog; writeBadWall reads its razbit flag to decide how
        /// to output a non-planar wall.
        /// </summary>
        public FromForm par;
        /// <summary>
        /// Sets up ni once, so every later ToString("n", ni) call gives the same layout.
        /// </summary>
        public ExportToSCADCommand()
        {            
            ni.NumberDecimalSeparator = ".";
            ni.NumberDecimalDigits = 9;
            ni.NumberGroupSeparator = "";
            ni.NegativeSign = "-";
        }

        public int vsd;

        #region матем.функции

        public double DlinaOtr(XYZ p1, XYZ p2)
        {
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) + (p1.Z - p2.Z) * (p1.Z - p2.Z));
        }

        /// <summary>
        /// Approximates the length of a curve by adding the chords of its tessellation. An unbound
        /// curve gives 0.
        /// </summary>
        public double CurveLen(Curve cr)
        {
            if (!cr.IsBound)
                return 0;

            List<XYZ> tmp = cr.Tessellate() as List<XYZ>;
            double res = 0;
            // Stops at Count - 1 so that each step measures one chord between neighbouring points;
            // a single point gives 0.
            for (int i = 0; i < tmp.Count - 1; i++)
                res += DlinaOtr(tmp[i], tmp[i + 1]);
            return res;
        }

        /// <summary>
        /// Midpoint of two points, used for edge centres and for the reference point in
        /// writeBadWall.
        /// </summary>
        public XYZ Seredina(XYZ p1, XYZ p2)
        {
            return (p1 + p2) / 2;
        }

        /// <summary>
        /// Returns the Z component of (p2-p1)×(p3-p1), which is twice the signed area in the XY
        /// plane; Z coordinates are ignored. For example, (0,0),(1,0),(0,1) gives +1, and swapping
        /// p2 and p3 gives -1.
        /// </summary>
        public double TriangArea(XYZ p1, XYZ p2, XYZ p3)  //если против часовой стрелки то отрицательный аллюр
        {
            return p1.X * p2.Y + p1.Y * p3.X + p2.X * p3.Y - p2.Y * p3.X - p1.Y * p2.X - p1.X * p3.Y;
        }

        /// <summary>
        /// Turning angle at p2, in degrees, as 180 ± the angle between the two segments. If either
        /// segment has zero length the result is 0. Example: (0,0)→(1,0)→(1,1) has area 1, so s =
        /// 0.5 and sin = 1, giving a = 90 and a return of 270; turning to (1,-1) instead returns
        /// 90; going straight on returns 180.
        /// </summary>
        public double PovorAngle(XYZ p1, XYZ p2, XYZ p3)
        {
            double s = TriangArea(p1, p2, p3) / 2;
            double a;
            double l1 = DlinaOtr(p1, p2);
            double l2 = DlinaOtr(p2, p3);
            if (l1 * l2 == 0) return 0;
            // The sine is rounded to 4 decimals so that values slightly above 1 from floating
            // error stay inside Asin's domain. Asin only yields 0..90 degrees, so a turn and its
            // supplement give the same magnitude.
            a = Math.Asin(Math.Round(2 * (Math.Abs(s)) / (l1 * l2), 4));
            if (a < 0)
                a += Math.PI;
            a = (180 * a) / Math.PI;
            // The sign of the area picks the side: a left (counter-clockwise) turn adds to 180 and
            // a right turn subtracts from it.
            if (s < 0)
                return (180 - a);
            else
                return (180 + a);
        }

        #endregion

        /// <summary>
        /// Writes one material value followed by a space onto the current line. The value is a
        /// Double parameter multiplied by koef. Callers wrap each call in try/catch and write "-1 "
        /// if an exception occurs.
        /// </summary>
        public void ParametrToStr(Document doc, Parameter par, double koef)
        {
            if (doc.Equals(null))
                return;
            if (par.Equals(null))
                return;

            StorageType paramType = par.StorageType;
            String result = "";
            double myDouble;
            switch (paramType)
            {
                // Only Double parameters are formatted. Any other storage type leaves result
                // empty, so only the separating space is written.
                case StorageType.Double:
                    myDouble = par.AsDouble();
                    myDouble = myDouble * koef;
                    result = myDouble.ToString("n", ni);
                    break;
            }

            // The trailing space keeps values apart on one line; the caller ends the line with
            // sw.WriteLine().
            sw.Write(result + " ");
        }

        /// <summary>
        /// Points are treated as the same when every axis differs by less than 1e-5 feet. This
        /// tolerance is used to merge tessellation points into unique vertices.
        /// </summary>
        public bool EquPoint(XYZ p1, XYZ p2)
        {
            return (Math.Abs(p1.X - p2.X) < 0.00001 && Math.Abs(p1.Y - p2.Y) < 0.00001 && Math.Abs(p1.Z - p2.Z) < 0.00001);
        }

        /// <summary>
        /// Coarser match (1e-4) on X and Y only. writeBadWall uses it to group 3D wall points by
        /// their plan position.
        /// </summary>
        public bool EquPointPoXY(XYZ p1, XYZ p2)
        {
            return (Math.Abs(p1.X - p2.X) < 0.0001 && Math.Abs(p1.Y - p2.Y) < 0.0001);
        }

        /// <summary>
        /// Writes "X Y Z" in metres using ni; toch does not affect the output. For example, (10, 0,
        /// -1) ft gives "3.048000000 0.000000000 -0.304800000".
        /// </summary>
        public string PointToStr(XYZ point, int toch)
        {
            string result;
            result = (point.X * FeetToMetr).ToString("n", ni) + " " + (point.Y * FeetToMetr).ToString("n", ni) + " " + (point.Z * FeetToMetr).ToString("n", ni);
            return result;
        }

        /// <summary>
        /// One segment as six numbers on one line, start point first.
        /// </summary>
        public string OtrToStr(XYZ bp, XYZ ep, int toch)
        {
            string result = PointToStr(bp, toch) + " " + PointToStr(ep, toch);
            return result;
        }

        /// <summary>
        /// Tests whether p4 lies in the plane through p1, p2 and p3. A, B, C and D are the
        /// determinant expansion of that plane's equation, and t is the equation evaluated at p4.
        /// If p1..p3 are collinear, A, B, C and D are all zero, so the result is true.
        /// </summary>
        public Boolean Plosk(XYZ p1, XYZ p2, XYZ p3, XYZ p4)
        {
            double A, B, C, D, t;
            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x, y, z;
            x1 = p1.X;
            y1 = p1.Y;
            z1 = p1.Z;
            x2 = p2.X;
            y2 = p2.Y;
            z2 = p2.Z;
            x3 = p3.X;
            y3 = p3.Y;
            z3 = p3.Z;
            x = p4.X;
            y = p4.Y;
            z = p4.Z;
            A = y1 * (z2 - z3) + y2 * (z3 - z1) + y3 * (z1 - z2);
            B = z1 * (x2 - x3) + z2 * (x3 - x1) + z3 * (x1 - x2);
            C = x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2);
            D = -x1 * (y2 * z3 - y3 * z2) - x2 * (y3 * z1 - y1 * z3) - x3 * (y1 * z2 - y2 * z1);
            t = (A * x + B * y + C * z + D);
            return (Math.Abs(t) < 0.00001);
        }

        /// <summary>
        /// Tests coplanarity of a point list against the plane of its first three points. Lists of
        /// three or fewer points are reported as planar, and the loop stops at the first point
        /// outside the plane.
        /// </summary>
        public Boolean Ploskost(ArrayList toch)
        {
            if (toch.Count <= 3)
                return true;
            XYZ p1 = (XYZ)toch[0];
            XYZ p2 = (XYZ)toch[1];
            XYZ p3 = (XYZ)toch[2];
            for (int i = 3; i < toch.Count; i++)
            {
                XYZ p4 = (XYZ)toch[i];
                if (!Plosk(p1, p2, p3, p4))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a curve as a chain of chords, one OtrToStr line per chord. A straight line
        /// tessellates to its two end points and so gives one line; an empty tessellation writes
        /// nothing.
        /// </summary>
        public void writeAMCurve(Curve curve)
        {
            List<XYZ> points;
            points = curve.Tessellate() as List<XYZ>;
            if (points.Count == 0) return;
            XYZ prewP;
            XYZ p;
            prewP = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                p = points[i];
                sw.WriteLine(OtrToStr(prewP, p, 2));
                prewP = p;
            }
        }

        /// <summary>
        /// Polygon block layout: a line with the vertex count, then one "X Y Z" line per vertex in
        /// list order.
        /// </summary>
        public void writePolygon(List<XYZ> points)
        {
            sw.WriteLine(points.Count.ToString());
            for (int i = 0; i < points.Count; i++)
                sw.WriteLine(PointToStr(points[i], 2));
        }

        /// <summary>
        /// Extreme coordinate of a point list: l chooses the axis through the XYZ indexer, and zn =
        /// 1 gives the maximum while zn = -1 gives the minimum, because multiplying by -1 reverses
        /// the comparison. For example, X values 2, 5, 3 give 5 with zn = 1 and 2 with zn = -1. The
        /// list must not be empty.
        /// </summary>
        public double maxPolKoor(List<XYZ> points, int l, int zn)   //l - 0 X 1 Y 2 Z
        {
            double res = points[0][l];
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i][l] * zn > res * zn)
                    res = points[i][l];
            }
            return res;
        }

        /// <summary>
        /// Uses the start point of each curve. For a closed profile, these start points are exactly
        /// its vertices.
        /// </summary>
        public double maxPolKoor(CurveArray CA, int l, int zn)   //l - 0 X 1 Y 2 Z
        {
            List<XYZ> points = new List<XYZ>();
            XYZ p;

            for (int i = 0; i < CA.Size; i++)
            {
                p = CA.get_Item(i).get_EndPoint(0);
                points.Add(p);
            }

            return maxPolKoor(points, l, zn);
        }

        public void writeAMCurves(CurveArray curves)
        {
            foreach (Curve curve in curves)
            {
                writeAMCurve(curve);
            }
        }

        public void write3D(AnalyticalModel AM)
        {
            // Writes every analytical curve of the model as chord lines through writeAMCurve.
            writeAMCurves(AM.GetCurves(AnalyticalCurveType.ActualCurves) as CurveArray);
        }

        /// <summary>
        /// Floor outline export: unique points, then index edges, then closed contours, then
        /// output. The output is the outer polygon, a line with the hole count, and then each hole
        /// polygon.
        /// </summary>
        public void writeFloor(AnalyticalModel AM, Element el)
        {
            List<Curve> curves;
            curves = AM.GetCurves(AnalyticalCurveType.ActualCurves) as List<Curve>;
            //нужно создать новый массив кривых. В котором будут точки, без повторений. И массив прямых. И применить к ним всем контур.
            ArrayList points = new ArrayList();
            // Merges the tessellation points of all curves into a list of unique points. A point
            // is added only when no stored point matches it within EquPoint tolerance, so the
            // first occurrence keeps its index.
            for (int i = 0; i < curves.Count; i++)
            {
                List<XYZ> points1;
                points1 = curves[i].Tessellate() as List<XYZ>;
                for (int j = 0; j < points1.Count; j++)
                {
                    XYZ p = points1[j];
                    int ff = 0;
                    for (int ii = 0; ii < points.Count; ii++)
                    {
                        if (EquPoint((XYZ)points[ii], p))
                        {
                            ff = 1;
                            break;
                        }
                    }
                    if (ff == 0)
                        points.Add(p);
                }
            }

            // Turns each pair of neighbouring tessellation points into an edge of indices into
            // points. Every tessellated point has a match from the merge above, so t1 and t2
            // resolve.
            ArrayList prr1 = new ArrayList();
            for (int i = 0; i < curves.Count; i++)
            {
                List<XYZ> points1;
                points1 = curves[i].Tessellate() as List<XYZ>;
                for (int j = 1; j < points1.Count; j++)
                {
                    int t1, t2;
                    t1 = -1;
                    t2 = -1;
                    for (int ii = 0; ii < points.Count; ii++)
                    {
                        if (EquPoint((XYZ)points[ii], points1[j - 1]))
                            t1 = ii;
                        if (EquPoint((XYZ)points[ii], points1[j]))
                            t2 = ii;
                    }

                    rebro ss;
                    ss.x = t1;
                    ss.y = t2;
                    prr1.Add(ss);
                }
            }

            // wasP[i] stays true until point i has been placed in some contour.
            bool[] wasP = new bool[points.Count];
            for (int i = 0; i < points.Count; i++)
                wasP[i] = true;

            // Each unvisited point starts a new contour. The walk repeatedly finds an edge
            // touching the current index t, removes it and moves to its other end. The walk stops
            // when that end is already visited, which closes the loop. For a square with edges
            // (0,1),(1,2),(2,3),(3,0), the walk from 0 gives [0,1,2,3] and stops at the edge back
            // to 0.
            ArrayList contur = new ArrayList();
            for (int i = 0; i < points.Count; i++)
                if (wasP[i])
                {
                    List<XYZ> points_contur = new List<XYZ>();
                    wasP[i] = false;
                    int t = i;
                    XYZ p = (XYZ)points[t];
                    points_contur.Add(p);
                    bool was = true;
                    while (was)
                    {
                        for (int j = 0; j < prr1.Count; j++)
                        {
                            if (((rebro)prr1[j]).x == t)
                            {
                                t = ((rebro)prr1[j]).y;
                                // Removing the used edge stops the walk from going back along it.
                                // The break after each step makes the scan restart from the first
                                // remaining edge for the next vertex.
                                prr1.Remove(prr1[j]);
                                j--;
                                if (!wasP[t])
                                {
                                    was = false;
                                    break;
                                }
                                else
                                {
                                    wasP[t] = false;
                                    p = (XYZ)points[t];
                                    points_contur.Add(p);
                                    break;
                                }
                            }
                            else
                                if (((rebro)prr1[j]).y == t)
                                {
                                    t = ((rebro)prr1[j]).x;
                                    prr1.Remove(prr1[j]);
                                    j--;
                                    if (!wasP[t])
                                    {
                                        was = false;
                                        break;
                                    }
                                    else
                                    {
                                        wasP[t] = false;
                                        p = (XYZ)points[t];
                                        points_contur.Add(p);
                                        break;
                                    }
                                }
                        }
                    }
                    contur.Add(points_contur);
                }

            // A single contour is written as the polygon with a hole count of 0.
            if (contur.Count == 1)
            {
                writePolygon((List<XYZ>)contur[0]);
                sw.WriteLine("0");
                return;
            }

            // Picks the outer contour. A contour replaces the current pick only when its maximum
            // X, Y and Z are all greater than or equal to the pick's. For example, a 10×10 outline
            // beats a hole spanning 2..4; if no contour qualifies, contour 0 stays.
            double amax, bmax, cmax;
            amax = maxPolKoor((List<XYZ>)contur[0], 0, 1);
            bmax = maxPolKoor((List<XYZ>)contur[0], 1, 1);
            cmax = maxPolKoor((List<XYZ>)contur[0], 2, 1);
            int jj = 0;
            for (int i = 1; i < contur.Count; i++)
            {
                double a, b, c;
                a = maxPolKoor((List<XYZ>)contur[i], 0, 1);
                b = maxPolKoor((List<XYZ>)contur[i], 1, 1);
                c = maxPolKoor((List<XYZ>)contur[i], 2, 1);
                if (a >= amax && b >= bmax && c >= cmax)
                {
                    amax = a;
                    bmax = b;
                    cmax = c;
                    jj = i;
                }
            }

            // Writes the chosen outer contour, the number of remaining contours, and then those
            // contours in their original order, skipping index jj.
            writePolygon((List<XYZ>)contur[jj]);
            sw.WriteLine((contur.Count - 1).ToString());
            for (int i = 0; i < jj; i++)
                writePolygon((List<XYZ>)contur[i]);
            for (int i = jj + 1; i < contur.Count; i++)
                writePolygon((List<XYZ>)contur[i]);
        }

        /// <summary>
        /// Returns the index of the longest edge among the four that lie furthest left, right, down
        /// and up, judged by edge midpoints. Edge i runs from the start of curve i to the start of
        /// curve i+1. The array needs at least two curves.
        /// </summary>
        public int LongKrain(CurveArray CA)
        {
            int l, r, u, d;
            XYZ P;
            XYZ rightup = new XYZ();
            XYZ leftdown = new XYZ();

            List<XYZ> points = new List<XYZ>();
            XYZ pp;
            for (int i = 0; i < CA.Size; i++)
            {
                pp = CA.get_Item(i).get_EndPoint(0);
                points.Add(pp);
            }

            l = r = d = u = 0;

            P = Seredina(points[0], points[1]);
            // Edge 0's midpoint seeds both extremes, and l, r, d and u all start at 0. Only X and
            // Y are compared, so Z keeps the value from new XYZ().
            leftdown = new XYZ(P.X, P.Y, leftdown.Z);
            rightup = new XYZ(P.X, P.Y, rightup.Z);
            pp = points[0];
            // Appending the first point again closes the loop, so points[i + 1] exists for the
            // last edge.
            points.Add(pp);

            // Starts at 1 because edge 0 already seeded the extremes. The left test uses <=, so a
            // later edge wins a tie for the left; the other three tests use strict comparisons, so
            // the first edge found wins.
            for (int i = 1; i < points.Count - 1; i++)
            {
                P = Seredina(points[i], points[i + 1]);

                if (P.X <= leftdown.X)
                {
                    leftdown = new XYZ(P.X, leftdown.Y, leftdown.Z);
                    l = i;
                }
                if (P.Y < leftdown.Y)
                {
                    leftdown = new XYZ(leftdown.X, P.Y, leftdown.Z);
                    d = i;
                }

                if (P.X > rightup.X)
                {
                    rightup = new XYZ(P.X, rightup.Y, rightup.Z);
                    r = i;
                }
                if (P.Y > rightup.Y)
                {
                    rightup = new XYZ(rightup.X, P.Y, rightup.Z);
                    u = i;
                }
            }

            // kk records the winner: 0 is left, 1 right, 2 bottom, 3 top. The strict > keeps the
            // earlier candidate in this order when lengths are equal.
            int kk = 0;
            double max;

            max = DlinaOtr(points[l], points[l + 1]);
            double len = DlinaOtr(points[r], points[r + 1]);
            if (len > max)
            {
                kk = 1;
                max = len;
            }
            len = DlinaOtr(points[d], points[d + 1]);
            if (len > max)
            {
                kk = 2;
                max = len;
            }
            len = DlinaOtr(points[u], points[u + 1]);
            if (len > max)
            {
                kk = 3;
                max = len;
            }

            switch (kk)
            {
                case 0: return l;
                case 1: return r;
                case 2: return d;
                case 3: return u;
            }
            return -1;
        }

        /// <summary>
        /// Rotates the curve order so that the edge chosen by LongKrain comes first, keeping the
        /// cyclic order. For example, with 6 curves and maxi = 4, the order becomes 4,5,0,1,2,3.
        /// </summary>
        public CurveArray NormalForm(CurveArray CA)
        {
            int i;
            int maxi = LongKrain(CA);

            CurveArray result = new CurveArray();

            for (i = maxi; i < CA.Size; i++)
                result.Append(CA.get_Item(i));
            for (i = 0; i < maxi; i++)
                result.Append(CA.get_Item(i));

            return result;
        }

         /// <summary>
         /// Writes exactly one angle line for a frame record. For a LocationPoint this is its
         /// Rotation; otherwise it is the STRUCTURAL_BEND_DIR_ANGLE value. Angles are written
         /// unscaled, unlike lengths. A null location or any exception writes "0.00000".
         /// </summary>
         public void writeAngle(Location loc, Element el)
        {
            if (loc == null)
            {
                sw.WriteLine("0.00000");
                return;
            }

            try
            {
                // Exact type comparison: only a LocationPoint itself takes this branch.
                if (loc.GetType() == typeof(Autodesk.Revit.DB.LocationPoint))
                {
                    LocationPoint LP = (LocationPoint)loc;
                    double ang = LP.Rotation;
                    sw.WriteLine(ang.ToString("n", ni));
                }

                else
                {
                    try
                    {
                        Parameter p;
                        // If the parameter is absent and p is null, reading StorageType throws,
                        // and the inner catch writes the default angle.
                        p = el.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
                        if (p.StorageType == StorageType.Double)
                        {
                            double angle = p.AsDouble();
                            sw.WriteLine(angle.ToString("n", ni));
                        }
                    }
                    catch
                    {
                        sw.WriteLine("0.00000");
                    }
                }
            }
            catch
            {
                sw.WriteLine("0.00000");
            }


        }


        /// <summary>
        /// Writes the section block for a frame: a line with the section code, an angle line, and a
        /// line of dimensions in metres. Two profile curves give code 3. Four curves give code 0
        /// with two side lengths. Other profiles are classified by their corner pattern as code 1
        /// or 2; when the pattern does not match, the bounding box is written with code 0.
        /// </summary>
        public void writeFrame(AnalyticalModel AM,Location loc, Element el)
        {
            int prr, j, i;
            double a, a1, a2, ang;
            AnalyticalModelSweptProfile AMSP = AM.GetSweptProfile();
            Profile pr = AMSP.GetSweptProfile();
            CurveArray cur = pr.Curves;
            
            // Two curves are read as two arcs. The radii are ordered, doubled to diameters, and
            // the outer diameter and the difference are written. For example, r = 0.5 and 0.4 ft
            // give 1.0 and 0.8, written as "0.304800000 0.060960000".
            if (cur.Size == 2)
            {
                sw.WriteLine("3");
                writeAngle(loc, el);
                Arc c1 = cur.get_Item(0) as Arc;
                Arc c2 = cur.get_Item(1) as Arc;
                double r1, r2;
                r1 = c1.Radius;
                r2 = c2.Radius;
                if (r1 < r2)
                {
                    a = r1;
                    r1 = r2;
                    r2 = a;
                }
                r1 *= 2; r2 *= 2;
                a = r1 - r2;
                sw.WriteLine((r1 * FeetToMetr).ToString("n", ni) + " " + (a * FeetToMetr).ToString("n", ni));
                return;
            }

            // Four curves: writes the lengths of the first two edges, swapped when the first edge
            // runs more along Y than X. This puts the X-direction side first. For example, a first
            // edge 1 ft along Y and a second edge 0.5 ft along X give "0.152400000 0.304800000".
            if (cur.Size == 4)
            {
                sw.WriteLine("0");
                writeAngle(loc, el);
                a1 = DlinaOtr(cur.get_Item(0).get_EndPoint(0), cur.get_Item(0).get_EndPoint(1));
                a2 = DlinaOtr(cur.get_Item(1).get_EndPoint(0), cur.get_Item(1).get_EndPoint(1));
                XYZ P;
                P = cur.get_Item(0).get_EndPoint(0) - cur.get_Item(0).get_EndPoint(1);
                if (Math.Abs(P.X) < Math.Abs(P.Y))
                {
                    a = a1;
                    a1 = a2;
                    a2 = a;
                }
                sw.WriteLine((a1 * FeetToMetr).ToString("n", ni) + " " + (a2 * FeetToMetr).ToString("n", ni));
                return;
            }

            // The same rotation as NormalForm, so that corner indices are counted from the longest
            // extreme edge.
            int maxi = LongKrain(cur);

            CurveArray CA = new CurveArray();

            for (i = maxi; i < cur.Size; i++)
                CA.Append(cur.get_Item(i));
            for (i = 0; i < maxi; i++)
                CA.Append(cur.get_Item(i));

            double[] Ang = new double[100];
            int AngleWas = 0;

            // Ang[i-1] is the turn at the end of curve i-1 into curve i. After the loop i equals
            // CA.Size, so the next line fills the last slot with the turn from the last curve back
            // into the first.
            for (i = 1; i < CA.Size; i++)
                Ang[i - 1] = PovorAngle(CA.get_Item(i - 1).get_EndPoint(0), CA.get_Item(i - 1).get_EndPoint(1), CA.get_Item(i).get_EndPoint(1));
            Ang[i-1] = PovorAngle(CA.get_Item( CA.Size-1).get_EndPoint(0), CA.get_Item(CA.Size-1).get_EndPoint(1), CA.get_Item(0).get_EndPoint(1));

            // VN holds the value of each recognised corner (90 or 270) and MN holds the curve
            // index where it was found. MNi counts the corners.
            double[] VN = new double[100]; //MN defolt = 0;
            int[] MN = new int[100];
            int MNi ;
            MNi = 0;
            AngleWas = 0;
            // A turn within 0.01 of 90 or 270 is recorded at once. Otherwise, two neighbouring
            // turns whose sum is within 0.01 of 450 are recorded as one 270 corner at the second
            // index; for example, two left turns of 225 each. AngleWas blocks a merged turn from
            // pairing again with the next one.
            for (i = 0; i < CA.Size; i++)
            {
                a1 = Ang[i];
                if (i > 0)
                    a2 = Ang[i - 1];
                else
                    a2 = 0;
                // A value of about 0 comes only from PovorAngle's zero-length case. It is skipped
                // and clears the pairing state.
                if (Math.Abs(a1) <= 0.01)
                    AngleWas = 0;
                else if (Math.Abs(a1 - 90) <= 0.01 || Math.Abs(a1 - 270) <= 0.01)
                    {
                        VN[MNi] = Math.Round(a1);
                        MN[MNi] = i;
                        MNi++;
                        AngleWas = 0;
                    }
                else
                    if (AngleWas == 0)
                    {
                        if (i > 0 && Math.Abs(a2 + a1 - 90) <= 0.01)
                        {
                            VN[MNi] = 90;
                            MN[MNi] = i;
                            MNi++;
                            AngleWas = 1;
                        }
                        else
                            if (i > 0 && Math.Abs(a2 + a1 - 450) <= 0.01)
                            {
                                VN[MNi] = 270;
                                MN[MNi] = i;
                                MNi++;
                                AngleWas = 1;
                            }
                    }
                    else
                        AngleWas = 0;
            }

            XYZ vs1, vs2;
            // Corner sequences, counted from the longest extreme edge, that select section codes 1
            // and 2. The count MNi and every value must match exactly.
            double[] BN = { 90, 90, 270, 90, 90, 270, 90, 90 };
            double[] CN = { 90, 90, 270, 270, 90, 90, 90, 90, 270, 270, 90, 90 };
            bool f = false;
            // Eight corners matching BN give code 1 with four values. These are the length of the
            // edge after corner 4, the distance between that edge's midpoint and edge 0's
            // midpoint, the midpoint distance between the edges after corners 1 and 7, and the
            // length of the edge after corner 1.
            switch (MNi)
            {
                case 8: f = true;
                    for (i = 0; i < 8; i++)
                        if (!(BN[i] == VN[i])) f = false;
                    if (f)
                    {
                        sw.WriteLine(1);
                        writeAngle(loc, el);
                        prr = MN[3] + 1;
                        a = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        j = 0;
                        vs1 = Seredina(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        vs2 = Seredina(CA.get_Item(j).get_EndPoint(0), CA.get_Item(j).get_EndPoint(1));
                        a1 = DlinaOtr(vs1, vs2);
                        prr = MN[0] + 1;
                        j = MN[6] + 1;
                        vs1 = Seredina(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        vs2 = Seredina(CA.get_Item(j).get_EndPoint(0), CA.get_Item(j).get_EndPoint(1));
                        a2 = DlinaOtr(vs1, vs2);
                        ang = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        a *= FeetToMetr; a1 *= FeetToMetr; a2 *= FeetToMetr; ang *= FeetToMetr;
                        sw.WriteLine(a.ToString("n", ni) + " " + a1.ToString("n", ni) + " " + a2.ToString("n", ni) + " " + ang.ToString("n", ni));
                    }
                    break;
                // Twelve corners matching CN give code 2 with six values. These are two midpoint
                // distances (between the edges after corners 3 and 9, and between edge 0 and the
                // edge after corner 6), then the lengths of the edges after corners 6 and 7, of
                // edge 0, and of the edge after corner 1.
                case 12: f = true;
                    for (i = 0; i < 12; i++)
                        if (!(CN[i] == VN[i])) f = false;
                    if (f)
                    {
                        sw.WriteLine(2);
                        writeAngle(loc, el);
                        prr = MN[2] + 1;
                        j = MN[8] + 1;
                        vs1 = Seredina(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        vs2 = Seredina(CA.get_Item(j).get_EndPoint(0), CA.get_Item(j).get_EndPoint(1));
                        a = DlinaOtr(vs1, vs2);
                        prr = 0;
                        j = MN[5] + 1;
                        vs1 = Seredina(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        vs2 = Seredina(CA.get_Item(j).get_EndPoint(0), CA.get_Item(j).get_EndPoint(1));
                        a1 = DlinaOtr(vs1, vs2);
                        prr = MN[5] + 1;
                        a2 = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        prr = MN[6] + 1;
                        ang = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        prr = 0;
                        double a3 = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        prr = MN[0] + 1;
                        double a4 = DlinaOtr(CA.get_Item(prr).get_EndPoint(0), CA.get_Item(prr).get_EndPoint(1));
                        a *= FeetToMetr; a1 *= FeetToMetr; a2 *= FeetToMetr; ang *= FeetToMetr; a3 *= FeetToMetr; a4 *= FeetToMetr;
                        sw.WriteLine(a.ToString("n", ni) + " " + a1.ToString("n", ni) + " " + a2.ToString("n", ni) + " " + ang.ToString("n", ni) + " " + a3.ToString("n", ni) + " " + a4.ToString("n", ni) );
                    }
                    break;
            }
            // Fallback for any unmatched profile, including eight or twelve corners with a
            // different pattern. It writes code 0 and the bounding box as the Y extent followed by
            // the X extent. Here imax holds the minimum X and imin the minimum Y. For example, X
            // 0..0.5 and Y 0..1 ft give "0.304800000 0.152400000".
            if (!f)
            {
                sw.WriteLine(0);
                writeAngle(loc, el);
                double dmax, emax;
                double imax, imin;
                dmax = maxPolKoor(CA, 0, 1);
                emax = maxPolKoor(CA, 1, 1);
                imax = maxPolKoor(CA, 0, -1);
                imin = maxPolKoor(CA, 1, -1);
                emax = emax - imin;
                dmax = dmax - imax;
                emax *= FeetToMetr;
                dmax *= FeetToMetr;
                sw.WriteLine(emax.ToString("n", ni) + " " + dmax.ToString("n", ni));

            }
        }

        public void writeLocation(AnalyticalModel AM)
        {
            // Writes the analytical model's point in metres on one line.
            XYZ P = AM.GetPoint() ;
            sw.WriteLine(PointToStr(P, 2));
        }

        /// <summary>
        /// Element name on its own line. Walls and floors write it after the geometry; family
        /// instances write it last.
        /// </summary>
        public void writeName(Element el)
        {
            sw.WriteLine(el.Name);
        }

        /// <summary>
        /// Record marker for a wall face. writeBadWall repeats it for every face it writes.
        /// </summary>
        public void writeWallInd()
        {
            sw.WriteLine("#3");
        }

        /// <summary>
        /// Looks up the material in the element's own document. The as cast yields null for a
        /// non-Material, and the later get_Parameter call then throws inside the caller's try
        /// block.
        /// </summary>
        Material GetMaterial(Element el, ElementId matId)
        {
            return el.Document.get_Element(matId) as Material;
        }

        /// <summary>
        /// Writes two lines for a wall. The first is the thickness in metres. The second holds
        /// seven material values taken from the first compound-structure layer: three Young's
        /// moduli, unit weight and three Poisson ratios, each followed by a space.
        /// </summary>
        public void writeWallInformation(Element el)
        {
            Wall wall = el as Wall;
            double th = wall.Width;

            try
            {
                th *= FeetToMetr;
                sw.WriteLine(th.ToString("n", ni));
            }
            catch
            {
                sw.WriteLine("0.00000");
            }

            IList<CompoundStructureLayer> CompStructLayers;
            CompStructLayers = wall.WallType.GetCompoundStructure().GetLayers();
            int NumOfLayers = CompStructLayers.Count;

            // A wall type with no layers still writes seven -1 placeholders, so the line keeps its
            // expected length.
            if (NumOfLayers == 0)
            {
                sw.WriteLine("-1 -1 -1 -1 -1 -1 -1");
                return;
            }
            
            CompoundStructureLayer myLayer;
            myLayer = CompStructLayers[0];
            if (myLayer.MaterialId == null)
            {
                sw.WriteLine("-1 -1 -1 -1 -1 -1 -1");
                return;
            }

            Parameter a;


            // The three moduli share one try block. If an exception occurs, "-1 -1 -1 " is written
            // for the group.
            try
            {
                //модуль юнга

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD1);
                ParametrToStr(el.Document, a, KYoung);

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD2);
                ParametrToStr(el.Document, a, KYoung);

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD3);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 -1 -1 ");
            }

            try
            {
                //плотность
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT);
                // Unit weight is scaled by KYoung squared, unlike the moduli, which take a single
                // factor.
                ParametrToStr(el.Document, a, KYoung * KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                //АСт

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD1);
                ParametrToStr(el.Document, a, 1);

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD2);
                ParametrToStr(el.Document, a, 1);

                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD3);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 -1 -1 ");
            }

            // Ends the material line that the Write calls above have been filling.
            sw.WriteLine();
        }

        /// <summary>
        /// Next index on a ring of size s; for example, (3, 4) gives 0.
        /// </summary>
        public int nextnum(int k, int s)
        {
            k++;
            k %= s;
            return k;
        }

        /// <summary>
        /// Previous index on a ring of size s; for example, (0, 4) gives 3.
        /// </summary>
        public int prevnum(int k, int s)
        {
            if (k == 0)
                return (s - 1);
            k--;
            return k;
        }

        /// <summary>
        /// Export for a non-planar wall: it cuts the wall into vertical strips between neighbouring
        /// plan vertices and writes each strip as a separate four-point "#3" record. Each record
        /// carries the wall's name and material information.
        /// </summary>
        public void writeBadWall(List <Curve> curves, Element el)
        {
            Form1 dlg = new Form1(UnitSys);
            // Any exception in the steps below ends the wall's output silently. Lines already
            // written for this wall stay in the file.
            try
            {
                // The dialog appears only for the first non-planar wall; its result in par is
                // reused for later walls.
                if (!wasbadwall)
                {
                    wasbadwall = true;
                    dlg.ShowDialog();
                    par = dlg.pra;
                }

                //получаем все точки из кривых
                XYZ p = new XYZ();
                // points1 holds the unique 3D points. points2 holds their unique plan projections
                // with Z set to 0, matched within the EquPointPoXY tolerance. A projection is
                // tested only when its 3D point is new.
                ArrayList points1 = new ArrayList();
                ArrayList points2 = new ArrayList();
                
                for (int i = 0; i < curves.Count; i++)
                {
                    List<XYZ> points;
                    Curve c = curves[i];

                    if (c.IsBound)
                    {
                        points = c.Tessellate() as List<XYZ>;
                        for (int j = 0; j < points.Count; j++)
                        {
                            p = points[j];
                            int ff = 0;
                            for (int ii = 0; ii < points1.Count; ii++)
                            {
                                if (EquPoint((XYZ)points1[ii], p))
                                {
                                    ff = 1;
                                    break;
                                }
                            }  
                            if (ff == 0)
                            {
                                points1.Add(p);

                                p = new XYZ(p.X, p.Y, 0);
                                ff = 0;
                                for (int ii = 0; ii < points2.Count; ii++)
                                {
                                    if (EquPointPoXY((XYZ)points2[ii], p))
                                    {
                                        ff = 1;
                                        break;
                                    }
                                }
                                if (ff == 0)
                                {
                                    points2.Add(p);
                                }
                            }
                        }
                    }
                }

                //получаем список ребер 
                ArrayList prr1 = new ArrayList();
                // Index edges between the unique 3D points. An edge is stored only when both ends
                // were found, which guards against points that the tolerances did not merge.
                for (int i = 0; i < curves.Count; i++)
                {
                    List<XYZ> points;
                    Curve c = curves[i];
                    if (c.IsBound)
                    {
                        points = c.Tessellate() as List<XYZ>;
                        for (int j = 1; j < points.Count; j++)
                        {
                            int t1, t2;
                            t1 = -1;
                            t2 = -1;
                            for (int ii = 0; ii < points1.Count; ii++)
                            {
                                if (EquPoint((XYZ)points1[ii], points[j - 1]))
                                    t1 = ii;
                                if (EquPoint((XYZ)points1[ii], points[j]))
                                    t2 = ii;
                            }

                            rebro ss;
                            ss.x = t1;
                            ss.y = t2;
                            if (t1 >= 0 && t2 >= 0)
                            {
                                prr1.Add(ss);
                            }
                        }
                    }
                }
          
                //получем точку из points2 внури контура (самую левую) и саму точку внути контура
                int[] inside = new int [200];
                int i1 = 0;
                // For each plan point, collects the plan positions of the other ends of all edges
                // that touch it. Vertical edges project onto the point itself, so they give a zero
                // vector.
                for (int i = 0; i < points2.Count; i++)
                {
                    double x, y;
                    x = ((XYZ)points2[i]).X;
                    y = ((XYZ)points2[i]).Y;
                    double[,] ends = new double [100,2];
                    int j = 0;
                    for (int ii = 0; ii < prr1.Count; ii++)
                    {
                        if (Math.Abs(((XYZ)points1[((rebro)prr1[ii]).x]).X - x) < 0.00001 &&
                             Math.Abs(((XYZ)points1[((rebro)prr1[ii]).x]).Y - y) < 0.00001 )
                        {
                            ends[j, 0] = ((XYZ)points1[((rebro)prr1[ii]).y]).X;
                            ends[j, 1] = ((XYZ)points1[((rebro)prr1[ii]).y]).Y;
                            j++;
                        }
                        else
                            if (Math.Abs(((XYZ)points1[((rebro)prr1[ii]).y]).X - x) < 0.00001 &&
                             Math.Abs(((XYZ)points1[((rebro)prr1[ii]).y]).Y - y) < 0.00001)
                            {
                                ends[j, 0] = ((XYZ)points1[((rebro)prr1[ii]).x]).X;
                                ends[j, 1] = ((XYZ)points1[((rebro)prr1[ii]).x]).Y;
                                j++;
                            }
                    }

                    // Scans pairs of neighbour vectors for a pair pointing in opposite directions
                    // (negative dot product above 1e-5). The test below reads ki and jj after the
                    // loops, so it reflects the last pair scanned. With exactly two neighbours,
                    // that pair is the only one, and the point is kept when the two do not point
                    // apart.
                    int jj = 0;
                    int ki = 0;
                    for (; ki < j - 1; ki++)
                    {
                        jj = ki + 1;
                        for (; jj < j; jj++)
                        {
                            if ((ends[ki, 0] - x) * (ends[jj, 0] - x) +
                                (ends[ki, 1] - y) * (ends[jj, 1] - y) < 0 && Math.Abs((ends[ki, 0] - x) * (ends[jj, 0] - x) +
                                (ends[ki, 1] - y) * (ends[jj, 1] - y) ) > 0.00001)
                                break;
                        }
                    }
                    if (ki == j - 1 && jj == j) //точка входит в контур
                    {
                        inside[i1] = i;
                        i1++;
                    }
                }

                // pi is the reference point for the angular sort. With exactly two kept points it
                // is their midpoint. Otherwise the search looks for a pair of kept points with
                // every 3D point on one side of the line through them, ignoring collinear points.
                // The midpoint of that pair is used, with Z = RR (1) marking that a pair was found
                // and stopping the outer loop.
                XYZ pi = new XYZ();
                if (i1 == 2)
                    pi = Seredina((XYZ)points2[inside[0]], (XYZ)points2[inside[1]]);
                else
                {
                    pi = new XYZ(pi.X, pi.Y, 0);
                    int RR = 1;
                    for (int i = 0; i < i1 - 1 && Math.Abs(pi.Z) < 0.00001; i++)
                    {
                        for (int jj = i + 1; jj < i1; jj++)
                        {
                            int r;
                            r = 0;
                            for (; r < points1.Count && Math.Abs(TriangArea((XYZ)points2[inside[i]], (XYZ)points2[inside[jj]], (XYZ)points1[r])) < 0.00001; r++) ;
                            // If every point is collinear with the pair, the method returns
                            // without writing anything for this wall.
                            if (r == points1.Count)
                                return;
                            double tr1 = TriangArea((XYZ)points2[inside[i]], (XYZ)points2[inside[jj]], (XYZ)points1[r]);
                            for (; r < points1.Count; r++)
                            {
                                double tr2 = TriangArea((XYZ)points2[inside[i]], (XYZ)points2[inside[jj]], (XYZ)points1[r]);
                                if (Math.Abs(tr2) < 0.00001)
                                    continue;
                                if (tr2 * tr1 < 0) break;
                            }
                            if (r == points1.Count)
                            {
                                pi = Seredina((XYZ)points2[inside[i]], (XYZ)points2[inside[jj]]);
                                pi = new XYZ(pi.X, pi.Y, RR);
                                break;
                            }
                        }
                    }
                }

                // Exchange sort of the plan points around pi. Points i and j are swapped when
                // point j turns counter-clockwise from point i as seen from pi. Points collinear
                // with pi (area within 0.0001) keep their order.
                for (int i = 0; i < points2.Count-1; i++)
                {
                    for (int j = i + 1; j < points2.Count; j++)
                        if (TriangArea(pi, (XYZ)points2[i], (XYZ)points2[j]) > 0.0001  )
                        {
                            XYZ r;
                            r = (XYZ)points2[i];
                            points2[i] = points2[j];
                            points2[j] = r;
                        }
                }

                //точкам из олдточек сопоставляем номер в ньюточках
                int[] ot_nt = new int [10000];
                for (int i = 0; i < points1.Count; i++)
                {
                    int j = 0;
                    for(;j <points2.Count;j++)
                        if(EquPointPoXY((XYZ)points1[i], (XYZ)points2[j])) break;
                    ot_nt[i] = j;
                }

                //отсекаем лишние вершины
                for (int i = 0; i < points2.Count-1; i++)
                {                    
                    for (int jj = 0; jj < prr1.Count; jj++)
                    {
                        int rr1 = ((rebro)prr1[jj]).x;
                        int rr2 = ((rebro)prr1[jj]).y;

                        if (ot_nt[rr1] == i)
                        {
                            if (ot_nt[rr2] > i && ot_nt[rr2] != i+1)
                            {
                                // Only the X and Y of p are used here; its Z is replaced by the
                                // interpolated value a few lines below.
                                p = new XYZ(((XYZ)points2[i + 1]).X, ((XYZ)points2[i + 1]).Y, p.Z);
                                double ot_n1 = ((XYZ)points1[rr2]).Z - ((XYZ)points1[rr1]).Z;
                                double a = DlinaOtr((XYZ)points2[i], (XYZ)points2[i + 1]);
                                double b = DlinaOtr((XYZ)points2[i + 1], (XYZ)points2[ot_nt[rr2]]);
                                double ot_n2 = ot_n1 * a / (a + b);
                                p = new XYZ(p.X, p.Y, ((XYZ)points1[rr1]).Z + ot_n2);
                                points1.Add(p);
                                ot_nt[points1.Count - 1] = i + 1;
                                rebro rtmp;
                                rtmp.x = rr1;
                                rtmp.y = points1.Count - 1;
                                prr1[jj] = rtmp;
                                rebro ss;
                                ss.x = points1.Count - 1;
                                ss.y = rr2;
                                prr1.Add(ss);
                                
                            }
                        }
                        else if (ot_nt[rr2] == i)
                            if (ot_nt[rr1] > i && ot_nt[rr1] != i + 1)
                            {
                                p = new XYZ(((XYZ)points2[i + 1]).X, ((XYZ)points2[i + 1]).Y, p.Z);
                                double ot_n1 = ((XYZ)points1[rr1]).Z - ((XYZ)points1[rr2]).Z;
                                double a = DlinaOtr((XYZ)points2[i], (XYZ)points2[i + 1]);
                                double b = DlinaOtr((XYZ)points2[i + 1], (XYZ)points2[ot_nt[rr1]]);
                                double ot_n2 = ot_n1 * a / (a + b);
                                p = new XYZ(p.X, p.Y, ((XYZ)points1[rr2]).Z + ot_n2);
                                points1.Add(p);
                                ot_nt[points1.Count - 1] = i + 1;
                                rebro rtmp;
                                rtmp.x = ((rebro)prr1[jj]).y;
                                rtmp.y = points1.Count - 1;
                                prr1[jj] = rtmp;
                                rebro ss;
                                ss.x = points1.Count - 1;
                                ss.y = rr1;
                                prr1.Add(ss);
                            }
                    }
                }

                //обьединяем коренюшки
                rebro [,] kor = new rebro[3000, 50];
                int [] kor_n = new int[3000];
                

                for (int i = 0; i < points2.Count-1; i++)
                {
                    kor_n[i] = 0;
                    for (int jj = 0; jj < prr1.Count; jj++)
                    {
                        if (ot_nt[((rebro)prr1[jj]).x] == i && ot_nt[((rebro)prr1[jj]).y] == i + 1)
                        {
                            kor[i, kor_n[i]] = (rebro)prr1[jj];
                            kor_n[i]++;
                        }
                        else
                            if (ot_nt[((rebro)prr1[jj]).x] == i + 1 && ot_nt[((rebro)prr1[jj]).y] == i)
                            {
                                rebro r;
                                r.x = ((rebro)prr1[jj]).y;
                                r.y = ((rebro)prr1[jj]).x;
                                kor[i, kor_n[i]] = r;
                                kor_n[i]++;
                            }
                    }
                    //сортируем
                    for (int j = 0; j < kor_n[i] - 1; j++)
                    {
                        for (int jj  = j + 1; jj < kor_n[i] ; jj ++)
                            if(Seredina ((XYZ)points1[kor[i,j].x] , (XYZ)points1[kor[i,j].y]).Z < Seredina ((XYZ)points1[kor[i,jj].x] , (XYZ)points1[kor[i,jj].y]).Z)
                            {
                                rebro tmp;
                                tmp = kor[i, j];
                                kor[i, j] = kor[i, jj];
                                kor[i, jj] = tmp;
                            }
                    }
                }

                //выводим результат
              
                if (!par.razbit)
                {
                    for (int i = 0; i < points2.Count - 1; i++)
                    {
                        int j = 0;
                        for (; j < kor_n[i]; j += 2)
                        {
                            writeWallInd();
                            sw.WriteLine("4");
                            sw.WriteLine(PointToStr((XYZ)points1[kor[i, j].x], 5));
                            sw.WriteLine(PointToStr((XYZ)points1[kor[i, j].y], 5));
                            sw.WriteLine(PointToStr((XYZ)points1[kor[i, j + 1].y], 5));
                            sw.WriteLine(PointToStr((XYZ)points1[kor[i, j + 1].x], 5));
                            sw.WriteLine("0");
                            writeName(el);
                            writeWallInformation(el);
                        }
                    }
                    return;
                }             
            }            
            catch
            {
            }
        }

        /// <summary>
        /// Wall export. The outline steps are the same as in writeFloor, but the unique points are
        /// first checked for coplanarity. A non-planar set goes to writeBadWall instead. A planar
        /// wall writes "#3", the polygon block, the name and the wall information.
        /// </summary>
        public void writeWall(AnalyticalModel AM, Element el)
        {
            int i, j;
            List<Curve> curves;
            curves = AM.GetCurves(AnalyticalCurveType.ActualCurves) as List<Curve>;
            //нужно создать новый массив кривых. В котором будут точки, без повторений. И массив прямых. И применить к ним всем контур.
            ArrayList points = new ArrayList();
            for (i = 0; i < curves.Count; i++)
            {
                List<XYZ> points1;
                points1 = curves[i].Tessellate() as List<XYZ>;
                for (j = 0; j < points1.Count; j++)
                {
                    XYZ p = points1[j];
                    int ff = 0;
                    for (int ii = 0; ii < points.Count; ii++)
                    {
                        if (EquPoint((XYZ)points[ii], p))
                        {
                            ff = 1;
                            break;
                        }
                    }
                    if (ff == 0)
                        points.Add(p);
                }
            }
            // The "#3" marker is written only after this test, because writeBadWall writes its own
            // marker for each face.
            if (!Ploskost(points))
            {
                writeBadWall(curves, el);
                return;
            }

            writeWallInd();

            ArrayList prr1 = new ArrayList();
            for (i = 0; i < curves.Count; i++)
            {
                List<XYZ> points1;
                points1 = curves[i].Tessellate() as List<XYZ>;
                for (j = 1; j < points1.Count; j++)
                {
                    int t1, t2;
                    t1 = -1;
                    t2 = -1;
                    for (int ii = 0; ii < points.Count; ii++)
                    {
                        if (EquPoint((XYZ)points[ii], points1[j - 1]))
                            t1 = ii;
                        if (EquPoint((XYZ)points[ii], points1[j]))
                            t2 = ii;
                    }

                    rebro ss;
                    ss.x = t1;
                    ss.y = t2;
                    prr1.Add(ss);
                }
            }

            bool[] wasP = new bool[points.Count];
            for (i = 0; i < points.Count; i++)
                wasP[i] = true;

            ArrayList contur = new ArrayList();
            for (i = 0; i < points.Count; i++)
                if (wasP[i])
                {
                    List<XYZ> points_contur = new List<XYZ>();
                    wasP[i] = false;
                    int t = i;
                    XYZ p = (XYZ)points[t];
                    points_contur.Add(p);
                    bool was = true;
                    while (was)
                    {
                        for (j = 0; j < prr1.Count; j++)
                        {
                            if (((rebro)prr1[j]).x == t)
                            {
                                t = ((rebro)prr1[j]).y;
                                prr1.Remove(prr1[j]);
                                j--;
                                if (!wasP[t])
                                {
                                    was = false;
                                    break;
                                }
                                else
                                {
                                    wasP[t] = false;
                                    p = (XYZ)points[t];
                                    points_contur.Add(p);
                                    break;
                                }
                            }
                            else
                                if (((rebro)prr1[j]).y == t)
                                {
                                    t = ((rebro)prr1[j]).x;
                                    prr1.Remove(prr1[j]);
                                    j--;
                                    if (!wasP[t])
                                    {
                                        was = false;
                                        break;
                                    }
                                    else
                                    {
                                        wasP[t] = false;
                                        p = (XYZ)points[t];
                                        points_contur.Add(p);
                                        break;
                                    }
                                }
                        }
                    }
                    contur.Add(points_contur);
                }

            // The same outer-contour choice and hole layout as in writeFloor.
            if (contur.Count == 1)
            {
                writePolygon((List<XYZ>)contur[0]);
                sw.WriteLine("0");
            }
            else
            {
                double amax, bmax, cmax;
                amax = maxPolKoor((List<XYZ>)contur[0], 0, 1);
                bmax = maxPolKoor((List<XYZ>)contur[0], 1, 1);
                cmax = maxPolKoor((List<XYZ>)contur[0], 2, 1);
                int jj = 0;
                for (i = 1; i < contur.Count; i++)
                {
                    double a, b, c;
                    a = maxPolKoor((List<XYZ>)contur[i], 0, 1);
                    b = maxPolKoor((List<XYZ>)contur[i], 1, 1);
                    c = maxPolKoor((List<XYZ>)contur[i], 2, 1);
                    if (a >= amax && b >= bmax && c >= cmax)
                    {
                        amax = a;
                        bmax = b;
                        cmax = c;
                        jj = i;
                    }
                }

                writePolygon((List<XYZ>)contur[jj]);
                sw.WriteLine((contur.Count - 1).ToString());
                for (i = 0; i < jj; i++)
                    writePolygon((List<XYZ>)contur[i]);
                for (i = jj + 1; i < contur.Count; i++)
                    writePolygon((List<XYZ>)contur[i]);
            }
            writeName(el);
            writeWallInformation(el);
        }

        /// <summary>
        /// A wall without an analytical model produces no output at all.
        /// </summary>
        public void Wall(Element el)
        {
            Autodesk.Revit.DB.Structure.AnalyticalModel AM = null;
            Wall wall = (Wall)el;
            AM = wall.GetAnalyticalModel();
            if (AM != null)
                writeWall(AM, el);
        }

        /// <summary>
        /// Floor record: "#2", the polygon block, the name, the thickness line in metres, and a
        /// line of seven material values from the first layer. Each value has its own try block, so
        /// a failure replaces only that one value with -1.
        /// </summary>
        public void Floor(Element el)
        {
            // The marker is written before the analytical model is checked. A floor without a
            // model shows a message box and continues with name and materials but no polygon.
            sw.WriteLine("#2");

            AnalyticalModel AM = null;
            Floor floor = (Floor)el;
            
            AM = floor.GetAnalyticalModel();
            
            if (AM != null)
            writeFloor(AM,el);
            else
            {
                MessageBox.Show("Suxx in Floor");
            }

            writeName(el);
 
            //выводим толщину пола
            double thfl = 0;
            Parameter aa = floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            // A missing thickness parameter leaves 0, so the thickness line is always written.
            if (aa != null)
            {
                thfl = aa.AsDouble();
                thfl *= FeetToMetr;
            }
            sw.WriteLine(thfl.ToString("n", ni));

            IList<CompoundStructureLayer> CompStructLayers;
            CompStructLayers = floor.FloorType.GetCompoundStructure().GetLayers();

            CompoundStructureLayer myLayer;
            // Takes the first layer directly, before any try block. A type with no layers throws
            // out of this method.
            myLayer = CompStructLayers[0];
            
            Parameter a;

            try
            {
                //модуль юнга
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD1);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD2);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }


            try
            {
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD3);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                //плотность
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT);
                ParametrToStr(el.Document, a, KYoung * KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                //АСт
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD1);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD2);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = GetMaterial(el, myLayer.MaterialId).get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD3);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            sw.WriteLine();
        }

        //потолок
        public void CeilingAndFloor(Element el)
        {
        }

        //ленточный фундамент
        public void ContFooting(Element el)
        {

        }

        /// <summary>
        /// Asks for the output path. put is set only when the user picks a file, so a cancelled
        /// dialog leaves it empty and Execute returns Cancelled.
        /// </summary>
        private void SaveDia()
        {
            SaveFileDialog mySaveFileDialog = new SaveFileDialog();
            mySaveFileDialog.Filter = "SCAD|*.r2s";
            mySaveFileDialog.Title = "Save file";
            mySaveFileDialog.InitialDirectory = "d:\\test";
            mySaveFileDialog.ShowDialog();
            if (mySaveFileDialog.FileName != "")
                put = mySaveFileDialog.FileName;
        }

        /// <summary>
        /// Output path chosen in SaveDia.
        /// </summary>
        private string put;
        /// <summary>
        /// Writer shared by all write methods. It is created in Execute and closed at the end of
        /// Execute.
        /// </summary>
        private StreamWriter sw;        

        /// <summary>
        /// Frame record for beams, braces and columns only; other structural types and elements
        /// without an analytical model are skipped before "#0" is written. The layout is the
        /// marker, axis chord lines, the section block from writeFrame, the material line and
        /// finally the name.
        /// </summary>
        public void FamilyInstance(Element el)
        {
            Autodesk.Revit.DB.Structure.StructuralType k = StructuralType.NonStructural;
            k = ((FamilyInstance)el).StructuralType;
            if (!(k == StructuralType.Beam || k == StructuralType.Brace || k == StructuralType.Column))
                return;

            AnalyticalModel AM = null;
            FamilyInstance famI = (FamilyInstance)el;
            AM = famI.GetAnalyticalModel();
            if (AM == null) return;
            sw.WriteLine("#0");

            Parameter a;
            Location loc = null;
            loc = el.Location;

            // The axis comes from the LocationCurve when the location is exactly that type, and
            // otherwise from the analytical model's own curve. If neither applies, a message box
            // is shown and no chord lines are written.
            if (loc.GetType() == typeof(Autodesk.Revit.DB.LocationCurve))
                writeAMCurve(((LocationCurve)loc).Curve);
            else if (AM.GetType() == typeof(AnalyticalModel))
                writeAMCurve(AM.GetCurve());
            else
            { 
                MessageBox.Show("Suxx");
            }

            Material m = null;
            // The material is found by parameter name; the first parameter named "Column Material"
            // or "Beam Material" wins. If none is found, m stays null, and each lookup below
            // throws and writes "-1 ".
            foreach (Parameter p in famI.Parameters)
            {
                string str = p.Definition.Name;
                if(str == "Column Material" || str == "Beam Material")
                {
                    ElementId matId = p.AsElementId();
                    m = cmdData.Application.ActiveUIDocument.Document.get_Element(matId) as Material;
                    break;
                }
            }

            try
            {
                // If writeFrame fails, a default block of three lines is written instead: code 0,
                // angle 0 and dimensions "0 0". This keeps the record layout intact.
                if (AM.GetType() == typeof(Autodesk.Revit.DB.Structure.AnalyticalModel))
                    writeFrame(AM, loc, el);
                else
                { sw.WriteLine(0); sw.WriteLine("0.00000"); sw.WriteLine("0 0"); }
            }
            catch
            {
                sw.WriteLine(0); sw.WriteLine("0.00000"); sw.WriteLine("0 0");
            }

            //Модуль юнга
            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD1);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD2);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD3);
                ParametrToStr(el.Document, a, KYoung);
            }
            catch
            {
                sw.Write("-1 ");

            }

            //плотность
            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT);
                ParametrToStr(el.Document, a, KYoung * KYoung);
            }
            catch
            {
                sw.Write("-1 ");
            }

            //АСТ
            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD1);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD2);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            try
            {
                a = m.get_Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD3);
                ParametrToStr(el.Document, a, 1);
            }
            catch
            {
                sw.Write("-1 ");
            }

            sw.WriteLine();
            writeName(el);
        }

        /// <summary>
        /// Chooses the file and opens the writer. It then exports either the selected elements or,
        /// with an empty selection, every family instance, wall and floor of the active document.
        /// It always returns Succeeded once a file was chosen.
        /// </summary>
        public Result Execute(ExternalCommandData ComDat, ref string message, ElementSet ElSet)
        {
            cmdData = ComDat;
            SaveDia();            
            if (string.IsNullOrEmpty(put))
                return Result.Cancelled;
            // Deleting first makes the Append mode below start from an empty file. File.Delete
            // does not throw when the file does not exist.
            File.Delete(put);
            FileStream fs = File.Open(put, FileMode.Append);
            // Encoding.Default means the element names are written in the system's ANSI code page.
            sw = new StreamWriter(fs, Encoding.Default);
            // Read before any element is processed, because writeBadWall hands it to its dialog.
            UnitSys = (int)ComDat.Application.ActiveUIDocument.Document.DisplayUnitSystem;
            ElementSet selectedElements = ComDat.Application.ActiveUIDocument.Selection.Elements;

            // Selected elements are dispatched by exact runtime type, so subclasses do not match
            // any branch.
            if (selectedElements.Size > 0)
            {
                try
                {
                    foreach (Element el in selectedElements)
                    {
                        if (el.GetType() == typeof(Autodesk.Revit.DB.Wall))
                        {
                            Wall(el);
                        }

                        if (el.GetType() == typeof(Autodesk.Revit.DB.Floor))
                        {
                            Floor(el);
                        }

                        if (el.GetType() == typeof(Autodesk.Revit.DB.CeilingAndFloor))
                        {
                            CeilingAndFloor(el);
                        }

                        if (el.GetType() == typeof(Autodesk.Revit.DB.ContFooting))
                        {
                            ContFooting(el);
                        }

                        if (el.GetType() == typeof(Autodesk.Revit.DB.FamilyInstance))
                        {
                            FamilyInstance(el);
                        }

                        // Flushing after each element keeps everything written so far on disk if a
                        // later element fails.
                        sw.Flush();
                    }
                }
                finally
                {
                    // The finally block closes the file even if an element throws. In selection
                    // mode no catch surrounds the loop, so that exception then leaves Execute.
                    sw.Close();
                    fs.Close();
                }

                return Result.Succeeded;

            }
            else
            {
                // Without a selection, the output comes in three passes: frames first, then walls,
                // then floors. Each element has its own try/catch, so a failure only skips that
                // element, keeping any lines it already wrote.
                FilteredElementIterator iter = null;
                iter = new FilteredElementCollector(ComDat.Application.ActiveUIDocument.Document).OfClass(typeof(FamilyInstance)).GetElementIterator();
                iter.Reset();
                vsd = 0;
                while (iter.MoveNext())
                {
                    try
                    {
                        Element el = iter.Current;

                        if (el.GetType() == typeof(Autodesk.Revit.DB.FamilyInstance))
                            FamilyInstance(el);
                        sw.Flush();
                    }

                    catch
                    {
                    }
                }

                iter = new FilteredElementCollector(ComDat.Application.ActiveUIDocument.Document).OfClass(typeof(Wall)).GetElementIterator();
                iter.Reset();
                vsd = 0;
                while (iter.MoveNext())
                {
                    try
                    {
                        Element el = iter.Current;

                        if (el.GetType() == typeof(Autodesk.Revit.DB.Wall))
                            Wall(el);
                        sw.Flush();
                    }

                    catch
                    {
                    }
                }

                iter = new FilteredElementCollector(ComDat.Application.ActiveUIDocument.Document).OfClass(typeof(Floor)).GetElementIterator();
                iter.Reset();
                vsd = 0;
                while (iter.MoveNext())
                {
                    try
                    {
                        Element el = iter.Current;
                        if (el.GetType() == typeof(Autodesk.Revit.DB.Floor))
                            Floor(el);
                        sw.Flush();
                    }

                    catch
                    {
                    }
                }

                // Closes the writer, then the stream, after all three passes.
                sw.Close();
                fs.Close();

                return Result.Succeeded;
            }
        }
    }
}
