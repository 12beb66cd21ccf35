// Простая замена CSG-ядра: тело модели есть объединение ее параллелепипедов без булевых операций.
using System;
using System.Globalization;
using System.IO;
using System.Text;

using obdera.spm.db;
using obdera.spm.trn;

namespace obdera.spm.csg
{
    /// <summary>
    /// Построение 3D модели: параллелепипеды объектов в ASCII STL файл DataBaseName.stl текущего каталога
    /// </summary>
    public class Builder3D
    {
        // Грани параллелепипеда по номерам вершин (бит 0 - DX, бит 1 - DY, бит 2 - DZ), нормали -X, +X, -Y, +Y, -Z, +Z
        private static readonly int[,] _faces = { { 0, 4, 6, 2 }, { 1, 3, 7, 5 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 2, 3, 1 }, { 4, 5, 7, 6 } };

        private spmDB db = null;
        /// <summary>
        /// Collects the STL text across the recursive AddObject calls; the file is written only
        /// after the whole object tree has been visited.
        /// </summary>
        private StringBuilder stl = new StringBuilder();

        public Builder3D(spmDB db)
        {
            this.db = db;
        }

        public void Build()
        {
            stl.AppendLine("solid " + db.DataBaseName);
            // Object 1 is the first object the translator creates, the top model, and it is placed
            // at the origin because new double[3] is all zeros.
            AddObject(1, new double[3]);
            stl.AppendLine("endsolid " + db.DataBaseName);
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), db.DataBaseName + ".stl"), stl.ToString());
        }

        private void AddObject(int obj, double[] parentOrigin)
        {
            // Positions are relative: X, Y and Z add to the parent's origin, so a parent at X 10
            // with a child at X 5 puts the child at 15, and that sum is passed on to the child's
            // own children.
            double[] origin = { parentOrigin[0] + GetValue(obj, "X"), parentOrigin[1] + GetValue(obj, "Y"), parentOrigin[2] + GetValue(obj, "Z") };
            double[] size = { GetValue(obj, "DX"), GetValue(obj, "DY"), GetValue(obj, "DZ") };
            // A box is emitted only when all three sizes are positive; missing or non-numeric
            // sizes read as 0, so such an object adds no facets, but its subobjects are still
            // visited.
            if (size[0] > 0 && size[1] > 0 && size[2] > 0)
            {
                for (int f = 0; f < 6; f++)
                {
                    int[] normalVector = new int[3];
                    // Face f has its normal along axis f / 2, with sign -1 for even f and +1 for
                    // odd f, which gives -X, +X, -Y, +Y, -Z, +Z in the order of _faces; for f = 3
                    // the vector is 0 1 0.
                    normalVector[f / 2] = f % 2 * 2 - 1;
                    string normal = string.Join(" ", normalVector);
                    // Each quadrilateral face is split into the triangles (0,1,2) and (0,2,3) of
                    // its corner list.
                    AddFacet(normal, origin, size, _faces[f, 0], _faces[f, 1], _faces[f, 2]);
                    AddFacet(normal, origin, size, _faces[f, 0], _faces[f, 2], _faces[f, 3]);
                }
            }
            foreach (int sub in spmDBManager.GetIntArrayValue(db, "SPEC", obj))
            {
                AddObject(sub, origin);
            }
        }

        private void AddFacet(string normal, double[] origin, double[] size, params int[] corners)
        {
            stl.AppendLine("  facet normal " + normal);
            stl.AppendLine("    outer loop");
            foreach (int c in corners)
            {
                // Bits of the corner number pick which size is added on each axis: corner 6
                // (binary 110) gives the origin plus (0, DY, DZ). Invariant culture keeps a dot as
                // the decimal separator.
                stl.AppendLine(string.Format(CultureInfo.InvariantCulture, "      vertex {0} {1} {2}",
                    origin[0] + (c & 1) * size[0], origin[1] + (c >> 1 & 1) * size[1], origin[2] + (c >> 2 & 1) * size[2]));
            }
            stl.AppendLine("    endloop");
            stl.AppendLine("  endfacet");
        }

        /// <summary>
        /// Значение параметра объекта (0, если параметра нет или он пуст)
        /// </summary>
        private double GetValue(int obj, string iden)
        {
            double value = 0;
            // A failed parse leaves value at 0, which covers a missing parameter (index 0 reads as
            // an empty string) as well as an empty or non-numeric ZPAR.
            double.TryParse(spmDBManager.GetStringValue(db, "ZPAR", spmTranslator.FindParameter(db, obj, iden)), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }
}
