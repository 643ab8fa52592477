namespace Rallatro { }
