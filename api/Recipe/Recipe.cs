using BRARAVEL.Api.Recipe.Model;

namespace BRARAVEL.Api.Recipe
{
    /// <summary>
    /// The recipe's points and speeds, filled by the recipe side.
    /// </summary>
    public class RecipeCacher
    {
        public static RecipeCacher Instance { get; } = new();

        public List<RecipePoint> Points { get; set; } = new();

        public List<RecipeSpeed> Speeds { get; set; } = new();

        public RecipePoint GetPointByCode(string code) => Points.FirstOrDefault(p => p.Code == code);

        public RecipeSpeed GetSpeedByCode(string code) => Speeds.FirstOrDefault(s => s.Code == code);
    }
}

namespace BRARAVEL.Api.Recipe.Model
{
    public class RecipePoint
    {
        public string Code { get; set; }

        /// <summary>
        /// Axis code to target position; null: that axis does not move.
        /// </summary>
        public Dictionary<string, double?> PositionItems { get; set; } = new();

        public double Horiz { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double R { get; set; }

        public double RZ1 { get; set; }

        public double RZ2 { get; set; }

        /// <summary>
        /// Every position for index -1, else the one at that index.
        /// </summary>
        public List<RecipePointPosition> GetPositions(short index) =>
            PositionItems.Select(o => new RecipePointPosition { MotionCode = o.Key, Value = o.Value })
                .Where((_, i) => index == -1 || i == index).ToList();
    }

    public class RecipePointPosition
    {
        public string MotionCode { get; set; }

        public double? Value { get; set; }
    }

    public class RecipeSpeed
    {
        public string Code { get; set; }

        public double Vel { get; set; }

        public double Acc { get; set; }

        public double Dec { get; set; }
    }
}
