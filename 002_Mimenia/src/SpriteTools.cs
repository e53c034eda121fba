/*
 * Provides extension helpers that draw sprites with immediate-mode GUI, compute their
 * texture-coordinate rectangles and pixel sizes, and find the opaque bounds of a texture. Most
 * sprite methods branch the same way. Unpacked or rectangle-packed sprites divide textureRect by
 * the texture size, while tightly packed sprites take the bounding box of their uv array.
 * Draw(Rect) gets its source rectangle from UVs.
 */
using System;
using UnityEngine;

public static class SpriteTools {
    public static void Draw(this Sprite _spriteIndex,
                            float x, float y,
                            float image_xscale, float image_yscale){
        if (_spriteIndex == null)
            return;
        // Converts x and y from where the pivot should land to the corner of the GUI rect, scaling
        // the pivot and trim offsets by the image scale.
        x -= (_spriteIndex.pivot.x + _spriteIndex.rect.x
              - _spriteIndex.textureRect.x) * image_xscale;
        y -= (_spriteIndex.pivot.y + _spriteIndex.textureRectOffset.y
              - _spriteIndex.rect.height) * image_yscale;

        Rect coords = new Rect(x, y,
                               _spriteIndex.textureRect.width * image_xscale,
                               _spriteIndex.textureRect.height * image_yscale);
        Texture texture = _spriteIndex.texture;
        // Normalises pixel coordinates to the 0 to 1 range: textureRect x 64 and width 32 on a
        // 256-wide texture give x 0.25 and width 0.125.
        Rect texCoords = new Rect(_spriteIndex.textureRect.x / texture.width,
                                  _spriteIndex.textureRect.y / texture.height,
                                  _spriteIndex.textureRect.width / texture.width,
                                  _spriteIndex.textureRect.height / texture.height);
        GUI.DrawTextureWithTexCoords(coords, texture, texCoords);
    }

    public static void Draw(this Sprite _spriteIndex,
                            Rect _rect)
    {
        if (_spriteIndex == null)
            return;

        Texture     texture     = _spriteIndex.texture;
        Rect        texCoords   = _spriteIndex.UVs();
        float       ratio       = 1.0f;

        // The aspect ratio comes from pixels for rectangle sprites and from the UV bounds for
        // tightly packed ones.
        if(!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
        {
        	ratio = _spriteIndex.textureRect.width / _spriteIndex.textureRect.height;
        }
        else
        {
        	ratio = texCoords.width / texCoords.height;
        }

        Rect        coords      = new Rect(_rect);
        
        // Fits the sprite inside _rect while keeping its ratio. A 100x50 rect with ratio 4 first
        // gets width 200; that exceeds 100, so the size becomes 100x25, then it is centred.
        coords.width = _rect.height * ratio;
        if (_rect.width <= coords.width)
        {
            coords.width = _rect.width;
            coords.height = coords.width / ratio;
        }
        coords.center = _rect.center;
        
        GUI.DrawTextureWithTexCoords(coords, texture, texCoords);
    }

    public static Rect UVs(this Sprite _spriteIndex) {
        Rect uv;
        if(!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
        {
	        var texture = _spriteIndex.texture;
	        uv = new Rect(_spriteIndex.textureRect.x / texture.width,
	                      _spriteIndex.textureRect.y / texture.height,
	                      _spriteIndex.textureRect.width / texture.width,
	                      _spriteIndex.textureRect.height / texture.height);
	    }
	    else
	    {
	    	// The rect starts inverted, with min 1 and max 0, so the first uv vertex sets every
	    	// edge and later vertices only widen it. With no uvs it stays inverted.
	    	uv = new Rect(1, 1, -1, -1);
	    	for(int i = _spriteIndex.uv.Length-1; i >= 0; --i){
	    		Vector2 v = _spriteIndex.uv[i];
	    		uv.xMin = Mathf.Min(uv.xMin, v.x);
	    		uv.xMax = Mathf.Max(uv.xMax, v.x);
	    		uv.yMin = Mathf.Min(uv.yMin, v.y);
	    		uv.yMax = Mathf.Max(uv.yMax, v.y);
	    	}
	    }

        return uv;
    }

    public static Rect UVs(this Sprite _spriteIndex, Vector2 _pixelOffset) {
        Rect uv;
        if(!_spriteIndex.packed || _spriteIndex.packingMode == SpritePackingMode.Rectangle)
        {
	        Texture2D texture = _spriteIndex.texture;
	        // Insets every side by _pixelOffset: offset 1 on a 32-pixel-wide rect in a 256 texture
	        // gives x (x+1)/256 and width 30/256.
	        uv = new Rect( (_spriteIndex.textureRect.x + _pixelOffset.x) / texture.width,
	                       (_spriteIndex.textureRect.y + _pixelOffset.y) / texture.height,
	                       (_spriteIndex.textureRect.width - _pixelOffset.x*2) / texture.width,
	                       (_spriteIndex.textureRect.height - _pixelOffset.y*2) / texture.height);
	    }
	    else
	    {
	    	uv = new Rect(1, 1, -1, -1);
	    	for(int i = _spriteIndex.uv.Length-1; i >= 0; --i){
	    		var v = _spriteIndex.uv[i];
	    		uv.xMin = Mathf.Min(uv.xMin, v.x);
	    		uv.xMax = Mathf.Max(uv.xMax, v.x);
	    		uv.yMin = Mathf.Min(uv.yMin, v.y);
	    		uv.yMax = Mathf.Max(uv.yMax, v.y);
	    	}
	    	// The packed branch applies the same inset to the uv bounds, converted to texture
	    	// fractions.
	    	uv.xMin += _pixelOffset.x / _spriteIndex.texture.width;
	    	uv.yMin += _pixelOffset.y / _spriteIndex.texture.height;
	    	uv.xMax -= _pixelOffset.x / _spriteIndex.texture.width;
	    	uv.yMax -= _pixelOffset.y / _spriteIndex.texture.height;
	    }
	    
        return uv;
    }

    public static Rect FindTrimRect(this Texture2D _tex) {
        int w = _tex.width;
        int h = _tex.height;

        // Border based trimming:
        int rl = w - 1;
        int rr = 0;
        int rb = h - 1;
        int rt = 0;
    
        Texture2D readable = Candlelight.TextureX.GetReadableCopy(_tex);
        Color [] pix = readable.GetPixels();

        for(int i=pix.Length-1; i >= 0; --i) {
            // Pixels are read in rows of width w, so the index splits into column and row.
            int x = i % w;
            int y = i / w;
            
            // Pixels with alpha at or below 0.008 count as transparent.
            if (pix[i].a <= 0.008f)
                continue; //ignore
            rl = Math.Min(x, rl);
            rr = Math.Max(x, rr);
            rb = Math.Min(y, rb);
            rt = Math.Max(y, rt);
        }
        
        // The readable copy is destroyed once its pixels are read.
        GameObject.DestroyImmediate(readable, true);
        return new Rect(rl,rb,rr-rl+1, rt-rb+1);
    }

    /// <summary>
    /// Returns the size (in pratical terms, i.e. unscaled pixels) of this sprite.
    /// </summary>
    /// <param name="_sprite">Source</param>
    /// <returns>Size</returns>
    public static Vector2 Size(this Sprite _sprite) {
        if (!_sprite.packed || _sprite.packingMode == SpritePackingMode.Rectangle)
        {
            return _sprite.textureRect.size;
        }
        else
        {
            // Packed sprites turn their uv bounds back into pixels by scaling with the texture
            // size.
            var rect = UVs(_sprite);
            return new Vector2(rect.width * _sprite.texture.width, rect.height * _sprite.texture.height);
        }
    }
}
