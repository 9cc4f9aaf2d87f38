/*
 * Stand-in for Windows GDI (gdi32.dll) under Mono, which has none. It holds just the seven
 * calls that TexTricotControls.Utils.WinGDI declares and draws them through libgdiplus's flat
 * API on the HDC that Mono's Graphics.GetHdc() hands out, which is libgdiplus's own graphics
 * object. libgdiplus keeps that object busy until the DC is released, so each drawing call
 * releases it, draws and takes it again.
 */
#include <math.h>
#include <stddef.h>

typedef void GpGraphics;
typedef void GpPen;
typedef int GpStatus;

GpStatus GdipGetDC(GpGraphics *graphics, void **hdc);
GpStatus GdipReleaseDC(GpGraphics *graphics, void *hdc);
GpStatus GdipCreatePen1(unsigned int argb, float width, int unit, GpPen **pen);
GpStatus GdipDeletePen(GpPen *pen);
GpStatus GdipDrawLineI(GpGraphics *graphics, GpPen *pen, int x1, int y1, int x2, int y2);
GpStatus GdipDrawArc(GpGraphics *graphics, GpPen *pen, float x, float y, float width, float height,
                     float startAngle, float sweepAngle);

#define AD_COUNTERCLOCKWISE 1
#define AD_CLOCKWISE 2
#define MAX_DC 16

typedef struct { int x, y; } POINT;

/* What GDI keeps per DC: the current position, the selected pen and the arc direction. */
typedef struct
{
    void *hdc;
    int x, y;
    GpPen *pen;
    int arcDirection;
} DcState;

static DcState states[MAX_DC];

static DcState *state_of(void *hdc)
{
    DcState *free_slot = NULL;
    for (int i = 0; i < MAX_DC; i++)
    {
        if (states[i].hdc == hdc) return &states[i];
        if (!free_slot && !states[i].hdc) free_slot = &states[i];
    }
    if (!free_slot) free_slot = &states[0];
    free_slot->hdc = hdc;
    free_slot->x = free_slot->y = 0;
    free_slot->pen = NULL;
    free_slot->arcDirection = AD_COUNTERCLOCKWISE;
    return free_slot;
}

static void draw_line(void *hdc, GpPen *pen, int x1, int y1, int x2, int y2)
{
    if (!pen) return;
    GdipReleaseDC(hdc, hdc);
    GdipDrawLineI(hdc, pen, x1, y1, x2, y2);
    GdipGetDC(hdc, &hdc);
}

/* Where the radial from the centre through (x, y) meets the ellipse. */
static void radial_point(double cx, double cy, double rx, double ry, int x, int y, int *px, int *py)
{
    double dx = x - cx, dy = y - cy;
    double t = (rx > 0 && ry > 0 && (dx != 0 || dy != 0)) ? 1.0 / sqrt(dx * dx / (rx * rx) + dy * dy / (ry * ry)) : 0;
    *px = (int)lround(cx + t * dx);
    *py = (int)lround(cy + t * dy);
}

void *CreatePen(int style, int width, unsigned int colorref)
{
    /* COLORREF is 0x00BBGGRR; GDI+ wants opaque 0xAARRGGBB. */
    unsigned int argb = 0xFF000000u | ((colorref & 0xFF) << 16) | (colorref & 0xFF00) | ((colorref >> 16) & 0xFF);
    GpPen *pen = NULL;
    (void)style;
    GdipCreatePen1(argb, width < 1 ? 1.0f : (float)width, 0, &pen);
    return pen;
}

void *SelectObject(void *hdc, void *obj)
{
    DcState *s = state_of(hdc);
    GpPen *old = s->pen;
    s->pen = obj;
    return old;
}

int DeleteObject(void *obj)
{
    if (!obj) return 0;
    return GdipDeletePen(obj) == 0;
}

int MoveToEx(void *hdc, int x, int y, POINT *old)
{
    DcState *s = state_of(hdc);
    if (old) { old->x = s->x; old->y = s->y; }
    s->x = x;
    s->y = y;
    return 1;
}

int LineTo(void *hdc, int x, int y)
{
    DcState *s = state_of(hdc);
    draw_line(hdc, s->pen, s->x, s->y, x, y);
    s->x = x;
    s->y = y;
    return 1;
}

int SetArcDirection(void *hdc, int direction)
{
    DcState *s = state_of(hdc);
    int old = s->arcDirection;
    if (direction != AD_CLOCKWISE && direction != AD_COUNTERCLOCKWISE) return 0;
    s->arcDirection = direction;
    return old;
}

int ArcTo(void *hdc, int left, int top, int right, int bottom, int xr1, int yr1, int xr2, int yr2)
{
    DcState *s = state_of(hdc);
    double cx = (left + right) / 2.0, cy = (top + bottom) / 2.0;
    double rx = (right - left) / 2.0, ry = (bottom - top) / 2.0;
    /* Angles in degrees, clockwise on screen since y grows downwards. */
    double a1 = atan2(yr1 - cy, xr1 - cx) * 180.0 / M_PI;
    double a2 = atan2(yr2 - cy, xr2 - cx) * 180.0 / M_PI;
    double sweep = fmod(s->arcDirection == AD_CLOCKWISE ? a2 - a1 : a1 - a2, 360.0);
    if (sweep <= 0) sweep += 360.0;
    if (s->arcDirection != AD_CLOCKWISE) sweep = -sweep;

    int sx, sy, ex, ey;

    radial_point(cx, cy, rx, ry, xr1, yr1, &sx, &sy);
    radial_point(cx, cy, rx, ry, xr2, yr2, &ex, &ey);
    draw_line(hdc, s->pen, s->x, s->y, sx, sy);
    if (s->pen)
    {
        GdipReleaseDC(hdc, hdc);
        GdipDrawArc(hdc, s->pen, (float)left, (float)top, (float)(right - left), (float)(bottom - top),
                    (float)a1, (float)sweep);
        GdipGetDC(hdc, &hdc);
    }
    s->x = ex;
    s->y = ey;
    return 1;
}
