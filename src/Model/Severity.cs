/*
 * Three issue levels, Error, Warning and Info, valued 0 to 2.
 */
namespace PrePlotCheck.Model
{
    public enum Severity { Error = 0, Warning = 1, Info = 2 }
}
