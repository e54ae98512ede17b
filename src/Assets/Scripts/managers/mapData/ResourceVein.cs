/*
 * Builds and stores resource veins, which are connected groups of grid cells that share one
 * resource type, metal or silica. GetResourceVeinsFromMap reads a texture and marks each grid cell
 * by which border rows and columns of its pixels carry red (metal) or blue (silica). It then
 * flood-fills neighbouring marked cells into veins and writes them all to a binary file through
 * Save. Load reads one vein back, and callers query its cells with GetCells, GetCellList or
 * HasCell.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

[System.Serializable]
public class ResourceVein
{
	private ResourceVeinType type;
    public int id;

    /// <summary>
    /// Bit flags for which borders of a cell carry the resource. They combine, so a cell touched on
    /// its bottom and left edges holds DOWN | LEFT, which is 6.
    /// </summary>
    [System.FlagsAttribute][System.Serializable]
    public enum Directions
    {
        NONE = 0,
        UP = 1 << 0,
        DOWN = 1 << 1,
        LEFT = 1 << 2,
        RIGHT = 1 << 3
    }

    /// <summary>
    /// Cell coordinates as whole numbers stored in Vector2s, kept in the order they were found.
    /// </summary>
    private List<Vector2> cells;
    
    public ResourceVein()
    {
        cells = new List<Vector2>();
    }

	public void AddCell(Vector2 _cell)
	{
        cells.Add(_cell);
    }

    public Vector2[] GetCells()
    {
        return cells.ToArray();
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller alter this vein; GetCells returns an
    /// array copy instead.
    /// </summary>
    public List<Vector2> GetCellList()
    {
        return cells;
    }

    public bool HasCell(Vector2 _cell)
    {
        return cells.Contains(_cell);
    }

	public ResourceVeinType GetType()
	{
		return type;
	}

    public static void GetResourceVeinsFromMap(Texture2D _texture, int _gridSize, string _fileName, int _minSize = -1)
    {
        // Pixels per grid cell along one side; for example, a 1024-wide texture with _gridSize 64
        // gives 16. Only the width is used, so rows are split by the same size.
        int mapCellSize = _texture.width / _gridSize;
        // GetPixels returns rows from the bottom up, so a pixel's index is row * width + column.
        Color[] pixels = _texture.GetPixels();
        List<ResourceVein> resourceVeins = new List<ResourceVein>();

        List<Vector2> metalCells = new List<Vector2>();
        List<Vector2> silicaCells = new List<Vector2>();

        // The first index is the cell's pixel column and the second is its pixel row, matching how
        // baseX and baseY are derived below.
        Directions[,] metalDirs = new Directions[_gridSize, _gridSize];
        Directions[,] silicaDirs = new Directions[_gridSize, _gridSize];

        for(int y = 0; y < _gridSize; y++)
        {
            for(int x = 0; x < _gridSize; x++)
            { 
                // Here y picks the pixel column and x the pixel row. For cell [2,3] with 16-pixel
                // cells, baseX is 32 and baseY is 48.
                int baseX = y * mapCellSize;
                int baseY = x * mapCellSize;

                int index = 0;

                // Only the four border lines of each cell's pixels are sampled, so a resource
                // lying only inside a cell never marks it. The bottom row sets DOWN and the top
                // row sets UP.
                for(int i = 0; i < mapCellSize; i++)
                {
                    index = baseY * _texture.width + baseX + i;

                    if (pixels[index].r > 0)
                    {
                        metalDirs[y, x] |= Directions.DOWN;
                    }
                    if (pixels[index].b > 0)
                    {
                        silicaDirs[y, x] |= Directions.DOWN;
                    }

                    index = (baseY + mapCellSize - 1) * _texture.width + baseX + i;

                    if (pixels[index].r > 0)
                    {
                        metalDirs[y, x] |= Directions.UP;
                    }
                    if (pixels[index].b > 0)
                    {
                        silicaDirs[y, x] |= Directions.UP;
                    }
                }

                // The left pixel column sets LEFT and the right one sets RIGHT.
                for (int j = 0; j < mapCellSize; j++)
                {
                    index = (baseY + j) * _texture.width + baseX;

                    if (pixels[index].r > 0)
                    {
                        metalDirs[y, x] |= Directions.LEFT;
                    }
                    if (pixels[index].b > 0)
                    {
                        silicaDirs[y, x] |= Directions.LEFT;
                    }

                    index = (baseY + j) * _texture.width + baseX + mapCellSize - 1;

                    if (pixels[index].r > 0)
                    {
                        metalDirs[y, x] |= Directions.RIGHT;
                    }
                    if (pixels[index].b > 0)
                    {
                        silicaDirs[y, x] |= Directions.RIGHT;
                    }
                }

                // Any flag marks the cell as holding the resource, and the Vector2 stores it as
                // (column, row).
                if (metalDirs[y, x] > 0)
                {
                    metalCells.Add(new Vector2(y, x));
                }
                if (silicaDirs[y, x] > 0)
                {
                    silicaCells.Add(new Vector2(y, x));
                }
            }
        }

        // Stored cells are mirrored through the grid; with _gridSize 64, cell (0,5) is saved as
        // (63,58).
        Vector2 cellOffset = new Vector2(_gridSize - 1, _gridSize - 1);
        Queue<Vector2> cellQueue = new Queue<Vector2>();
        ResourceVein current = null;
        // Shared by both passes, so metal and silica veins get distinct ids. Only kept veins take
        // a number, so the ids stay consecutive.
        int idCounter = 0;

        // Breadth-first fill. The seed and every neighbour are removed from the pending list when
        // queued, so no cell joins two veins or is queued twice.
        while (metalCells.Count > 0)
        {
            Vector2 cell = metalCells[0];
            current = new ResourceVein();
            current.type = ResourceVeinType.METAL;
            metalCells.Remove(cell);
            cellQueue.Enqueue(cell);

            while (cellQueue.Count > 0)
            {
                cell = cellQueue.Dequeue();
                current.AddCell(cellOffset - cell);

                Vector2 checkCell = cell;
                Directions dir = metalDirs[(int)cell.x, (int)cell.y];

                // A neighbour joins only if this cell's own edge flag points toward it; the
                // neighbour's opposite flag is not required. The bounds check keeps the neighbour
                // inside the grid.
                if ((dir & Directions.UP) != 0 && (int)cell.y < _gridSize - 1)
                {
                    checkCell.y += 1;
                    if (metalCells.Contains(checkCell))
                    {
                        metalCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.DOWN) != 0 && (int)cell.y > 0)
                {
                    checkCell.y -= 1;
                    if (metalCells.Contains(checkCell))
                    {
                        metalCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.LEFT) != 0 && (int)cell.x > 0)
                {
                    checkCell.x -= 1;
                    if (metalCells.Contains(checkCell))
                    {
                        metalCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.RIGHT) != 0 && (int)cell.x < _gridSize - 1)
                {
                    checkCell.x += 1;
                    if (metalCells.Contains(checkCell))
                    {
                        metalCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }
            }

            // Veins smaller than _minSize are dropped, though their cells are still used up; a
            // value of -1 keeps every vein.
            if (_minSize == -1 || current.cells.Count >= _minSize)
            {
                current.id = idCounter++;
                resourceVeins.Add(current);
            }
        }

        // The same fill runs for silica, using its own flags and pending list.
        while (silicaCells.Count > 0)
        {
            Vector2 cell = silicaCells[0];
            current = new ResourceVein();
            current.type = ResourceVeinType.SILICA;
            silicaCells.Remove(cell);
            cellQueue.Enqueue(cell);

            while (cellQueue.Count > 0)
            {
                cell = cellQueue.Dequeue();
                current.AddCell(cellOffset - cell);

                Vector2 checkCell = cell;
                Directions dir = silicaDirs[(int)cell.x, (int)cell.y];

                if ((dir & Directions.UP) != 0 && (int)cell.y < _gridSize - 1)
                {
                    checkCell.y += 1;
                    if (silicaCells.Contains(checkCell))
                    {
                        silicaCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.DOWN) != 0 && (int)cell.y > 0)
                {
                    checkCell.y -= 1;
                    if (silicaCells.Contains(checkCell))
                    {
                        silicaCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.LEFT) != 0 && (int)cell.x > 0)
                {
                    checkCell.x -= 1;
                    if (silicaCells.Contains(checkCell))
                    {
                        silicaCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }

                checkCell = cell;
                if ((dir & Directions.RIGHT) != 0 && (int)cell.x < _gridSize - 1)
                {
                    checkCell.x += 1;
                    if (silicaCells.Contains(checkCell))
                    {
                        silicaCells.Remove(checkCell);
                        cellQueue.Enqueue(checkCell);
                    }
                }
            }

            if (_minSize == -1 || current.cells.Count >= _minSize)
            {
                current.id = idCounter++;
                resourceVeins.Add(current);
            }
        }

        Debug.Log(resourceVeins.Count);

        // File layout is the vein count, then each vein as written by Save. FileMode.Create
        // overwrites any existing file.
        BinaryWriter writer = new BinaryWriter(File.Open(_fileName, FileMode.Create));
        writer.Write(resourceVeins.Count);
        for (int i = 0; i < resourceVeins.Count; i++)
        {
            resourceVeins[i].Save(writer);
        }
        writer.Close();
    }

    /// <summary>
    /// Writes the id, the type as an int, the cell count, then x and y of each cell as ints; Load
    /// reads them back in the same order.
    /// </summary>
    public void Save(BinaryWriter _writer)
    {
        _writer.Write(id);
        _writer.Write((int)type);
		_writer.Write(cells.Count);
		for (int i = 0; i < cells.Count; i++)
		{
			_writer.Write((int)cells[i].x);
			_writer.Write((int)cells[i].y);
		}
    }

    public void Load(BinaryReader _reader)
    {
        id = _reader.ReadInt32();
        type = (ResourceVeinType)_reader.ReadInt32();

        // Load vein cells count
        int count = _reader.ReadInt32();

        // Initialize cells array and create new store vector
		cells = new List<Vector2>();
        // One Vector2 can be reused because it is a struct, and Add stores a copy of it.
        Vector2 read = Vector2.zero;

        // Read out x/y values for each vein cell
		for (int i = 0; i < count; i++)
		{
            read.x = _reader.ReadInt32();
            read.y = _reader.ReadInt32();
			cells.Add(read);
		}
    }
}
