using System.Xml.Linq;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public interface IContainerFormat
{
    ContainerFormatting ParentObj        { get; set; }
    SymExpression       DisplayExpression { get; }
    bool                SizeChanged      { get; }
    
    void LocateAt(double x, double y, DispBoxCorner corner);
    void CalculateSize();
    SymMargin GetPadding();
    MathOnlyObj GetProcessExpr();
    void FromXml(XElement xml);
    XElement ToXml();
}
