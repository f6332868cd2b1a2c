#region 引用命名空间
using System;
using System.Drawing;
using System.Collections.Generic;
#endregion

namespace Mivatia.AnalyzIRFileSDK {
		public sealed class NORVAVANDrawingMath {

				#region 方法

				/// <summary>
				/// Normalises a rectangle drawn right-to-left or bottom-to-top. Example: X=10,
				/// Width=-4 becomes X=6, Width=4.
				/// </summary>
				public static System.Drawing.Rectangle Abs(System.Drawing.Rectangle rect) {
						System.Drawing.Rectangle ret=rect;

						if (ret.Width<0) {
								ret.X=rect.Right;
								ret.Width=-rect.Width;
						}
						if (ret.Height<0) {
								ret.Y=rect.Bottom;
								ret.Height=-rect.Height;
						}
						return ret;
				}
				public static System.Drawing.RectangleF Abs(System.Drawing.RectangleF rect) {
						System.Drawing.RectangleF ret=rect;

						if (ret.Width<0) {
								ret.X=rect.Right;
								ret.Width=-rect.Width;
						}
						if (ret.Height<0) {
								ret.Y=rect.Bottom;
								ret.Height=-rect.Height;
						}
						return ret;
				}
				public static System.Drawing.Size Abs(System.Drawing.Size size) {
						System.Drawing.Size ret=size;

						if (ret.Width<0) {
								ret.Width=-size.Width;
						}
						if (ret.Height<0) {
								ret.Height=-size.Height;
						}
						return ret;
				}
				public static bool Equals(System.Drawing.Color x,System.Drawing.Color y) {
						if (x.A!=y.A||x.R!=y.R||x.G!=y.G||x.B!=y.B) {
								return false;
						}
						return true;
				}

				public static bool Equals(System.Drawing.RectangleF x,System.Drawing.RectangleF y) {
						if (System.Math.Equals(x.X,y.X)&&System.Math.Equals(x.Y,y.Y)&&System.Math.Equals(x.Width,y.Width)&&System.Math.Equals(x.Height,y.Height)) {
								return true;
						}else {
								return false;
						}
				}
				public static float Distance(System.Drawing.PointF sPoint,System.Drawing.PointF ePoint) {
						float width=(sPoint.X-ePoint.X);
						float height=(sPoint.Y-ePoint.Y);
						return (float)System.Math.Sqrt(width*width+height*height);
				}
				/// <summary>
				/// Distance from tPoint to the segment from sPoint to ePoint. val is the projection
				/// fraction along the segment; values outside 0..1 clamp to the nearer end. If both
				/// ends coincide, the division gives NaN or infinity.
				/// </summary>
				public static float PointToLineDistance(System.Drawing.PointF sPoint,System.Drawing.PointF ePoint,System.Drawing.PointF tPoint) {
						PointF linePoint=new PointF(ePoint.X-sPoint.X,ePoint.Y-sPoint.Y);             //线
						PointF targetPoint=new PointF(tPoint.X-sPoint.X,tPoint.Y-sPoint.Y);             //标

						float val=(linePoint.X*targetPoint.X+linePoint.Y*targetPoint.Y);
						val/=(sPoint.X-ePoint.X)*(sPoint.X-ePoint.X)+(sPoint.Y-ePoint.Y)*(sPoint.Y - ePoint.Y);

						if (val<0f) {
								return Distance(sPoint,tPoint);
						}
						if (val>1f) {
								return Distance(ePoint,tPoint);
						}

						linePoint.X*=val;
						linePoint.Y*=val;

						linePoint.X+=sPoint.X;
						linePoint.Y+=sPoint.Y;

						return Distance(linePoint,tPoint);
				}
				/// <summary>
				/// Even-odd ray test. Each edge that crosses the point's row and lies to its left
				/// toggles the result. A point exactly on an edge may be counted either way.
				/// </summary>
				public static bool IsVisiblePointInPolyngon(Point[] pointList,Point point) { 
						int i=0;
						int j=pointList.Length-1;
						bool result=false;

						PointF internalPoint=new PointF(point.X,point.Y);

						for (i=0;i<pointList.Length;i++) {
								PointF pointI=pointList[i];
								PointF pointJ=pointList[j];

								//以20为例:判断(10,20)在x线以上，(30和50)都在以下，则所需要的实心点的X值为大于10的
								//以20为例:判断(30,20)在X线以下，(10和50)都在以上，则所需要的实心点的X值为小于30的
								if ((pointI.Y<internalPoint.Y && pointJ.Y>=internalPoint.Y) || (pointJ.Y<internalPoint.Y && pointI.Y>=internalPoint.Y)) {
										// Edges lying wholly to the right can never cross left of
										// the point, so they are skipped.
										if (pointI.X<=internalPoint.X || pointJ.X<=internalPoint.X) {
												result^=((pointI.X+(internalPoint.Y-pointI.Y)/(pointJ.Y-pointI.Y)*(pointJ.X-pointI.X))<internalPoint.X); 
										}
								} 
								j=i; 
						} 
						return result; 
				}
				/// <summary>
				/// Collects the rounded X values where the horizontal line at y crosses each
				/// polygon edge, sorted, so that consecutive pairs enclose the inside spans. The
				/// half-open Y test keeps a shared vertex from being counted twice.
				/// </summary>
				public static void IntersectionInPolygon(Point[] points,float y,List<int> intersection) { 
						int i=0;
						int j=points.Length-1;

						intersection.Clear();
						for (i=0;i<points.Length;i++) { 
								PointF pointI=points[i];
								PointF pointJ=points[j];

								if ((pointI.Y<y && pointJ.Y>=y) || (pointJ.Y<y && pointI.Y>=y)) { 
										intersection.Add((int)System.Math.Round(pointI.X+(y-pointI.Y)/(pointJ.Y-pointI.Y)*(pointJ.X-pointI.X))); 
								} 
								j=i; 
						}
						intersection.Sort(); 
				}
				/// <summary>
				/// Fills pointList with every integer point inside the polygon, scanning each row
				/// of its bounding box. The right end of each span is excluded. An empty point
				/// array adds nothing, because miny stays above maxy.
				/// </summary>
				public static void VisiblePointInPolyngon(Point[] points,System.Collections.Generic.List<Point> pointList) {
						int minx=int.MaxValue;
						int maxx=int.MinValue;
						int miny=int.MaxValue;
						int maxy=int.MinValue;

						for (int i=0;i<points.Length;i++) {
								if (minx>points[i].X) {
										minx=points[i].X;
								}
								if (maxx<points[i].X) {
										maxx=points[i].X;
								}
								if (miny>points[i].Y) {
										miny=points[i].Y;
								}
								if (maxy<points[i].Y) {
										maxy=points[i].Y;
								}
						}
						pointList.Clear();

						System.Collections.Generic.List<int> intersection=new System.Collections.Generic.List<int>();
						for (int y=miny;y<=maxy;y++) {
								intersection.Clear();
								IntersectionInPolygon(points,y,intersection);
								for (int i=0;i+1<intersection.Count;i+=2) {
										for (int x=intersection[i];x<intersection[i+1];x++) {
												pointList.Add(new Point(x,y));
										}
								}
						}
				}
				#endregion

		}
}
